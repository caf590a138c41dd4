/*
 * Shared base for power-adapter alerts built on the six-word user-message layout. Cause reads word
 * 2 as adapter cause flags, and ProcessAdapterRemedy turns word 5 into remedy text that subclasses
 * append after their own cause text.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    internal abstract class AdapterAlert : UserMessage
    {
        [Flags]
        protected enum AdapterCause : ushort
        {
            AdapterUnknown = 1 << 0,
            BelowSystemMinimum = 1 << 1,
            BelowMinimumForExpressCharge = 1 << 2,
            UndersizeAdapter = 1 << 3,
        }

        [Flags]
        protected enum AdapterRemedy : ushort
        {
            AttachCorrectWattageAdapter = 1 << 0,
        }

        public override Enum Cause { get { return (AdapterCause)Data[UserMessageDataLayout.Cause]; } }

        /// <summary>
        /// Only the AttachCorrectWattageAdapter bit of the remedy word is handled; its resource
        /// string is formatted with the Info2 word as argument {0}, and any other remedy value
        /// yields an empty string.
        /// </summary>
        protected string ProcessAdapterRemedy()
        {
            string result = string.Empty; ;
            AdapterRemedy originalCauses = (AdapterRemedy)Data[UserMessageDataLayout.Remedy];
            if (originalCauses.HasFlag(AdapterRemedy.AttachCorrectWattageAdapter))
            {
                result = string.Format(StringFinder.FindStringResource(AdapterRemedy.AttachCorrectWattageAdapter), Data[UserMessageDataLayout.Info2]);
            }
            return result;
        }

        protected AdapterAlert(ushort[] data) : base(data)
        { }
    }
}
