/*
 * Exception carrying the transmission id that could not be found. The id sits in a public readonly
 * field, and binary serialization writes and reads it under a key named after that field, next to
 * the base exception data.
 */
using System;
using System.Runtime.Serialization;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Common.Exceptions
{
    [Serializable]
    public class TransmissionIdNotFoundException : DtpException
    {
        public readonly TransmissionId TransmissionId;

        public TransmissionIdNotFoundException(TransmissionId transmissionId)
            : base($"Transmission Id: \"{transmissionId}\" not found.")
        {
            TransmissionId = transmissionId;
        }

        /// <summary>
        /// Lets the caller supply its own text, while the id is still stored separately for code
        /// that inspects it.
        /// </summary>
        public TransmissionIdNotFoundException(TransmissionId transmissionId, string message)
            : base(message)
        {
            TransmissionId = transmissionId;
        }

        public TransmissionIdNotFoundException(TransmissionId transmissionId, string message, Exception inner)
            : base(message, inner)
        {
            TransmissionId = transmissionId;
        }

        protected TransmissionIdNotFoundException(SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
            // Reads back the value GetObjectData stored under the same key, so renaming the field
            // changes the key and older serialized data would then fail to load.
            TransmissionId = (TransmissionId)info.GetValue(nameof(TransmissionId), typeof(TransmissionId));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(TransmissionId), TransmissionId);
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Always returns the not-found text built from the id, even when a custom message or inner
        /// exception was given.
        /// </summary>
        public override string ToString()
        {
            return $"Transmission Id: \"{TransmissionId}\" not found.";
        }
    }
}
