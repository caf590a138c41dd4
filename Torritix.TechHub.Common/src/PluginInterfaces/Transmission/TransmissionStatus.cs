/*
 * Mutable record of one transmission's id, state, handling transmitter and message, with a private
 * parameterless constructor beside the public ones.
 */
using System;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common.PluginInterfaces.Transmission
{
    [Serializable]
    public class TransmissionStatus
    {
        private TransmissionStatus() { }

        public TransmissionId Id { get; set; }
        public TransmissionState State { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Starts as a new Astra, but both public constructors overwrite it with their argument,
        /// null included.
        /// </summary>
        public Transmitter Transmitter { get; set; } = Transmitter.Astra;

        /// <summary>
        /// Message becomes an empty string here rather than null.
        /// </summary>
        public TransmissionStatus(TransmissionId id, Transmitter transmitter, TransmissionState state)
        : this(id, transmitter, state, string.Empty)
        {
        }

        public TransmissionStatus(TransmissionId id, Transmitter transmitter, TransmissionState state, string message)
        {
            Id = id;
            Transmitter = transmitter;
            State = state;
            Message = message;
        }
    }
}
