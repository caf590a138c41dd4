/*
 * Builds the text for alerts that cover the notebook and dock adapters together. Message calls
 * ProcessDualAdapterCause to pick one cause sentence from the cause flag word. Only when that
 * sentence is non-empty does it append the shared adapter remedy from AdapterAlert; otherwise the
 * whole message is empty.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    /// <summary>
    /// Generates reports of power adapter conditions reported by BIOS
    /// </summary>
    internal class DualAdapterAlert : AdapterAlert
    {
        /// <summary>
        /// Each bit names which adapter is affected, so most conditions appear twice, once for the
        /// dock adapter and once for the notebook adapter.
        /// </summary>
        [Flags]
        private enum DualAdapterCause : ushort
        {
            DualAdapterError = 1 << 0,
            PowerIsFromNotebookAdapter = 1 << 1,
            DockAdapterBelowSystemMinimum = 1 << 2,
            NotebookAdapterBelowSystemMinimum = 1 << 3,
            DockAdapterBelowMinimumForExpressCharge = 1 << 4,
            NotebookAdapterBelowMinimumForExpressCharge = 1 << 5,
            DockAdapterUnknown = 1 << 6,
            NotebookAdapterUnknown = 1 << 7
        }

        public override Enum Cause { get { return (DualAdapterCause)Data[UserMessageDataLayout.Cause]; } }

        public override string Message
        {
            get
            {
                string causeAndConfig = ProcessDualAdapterCause();
                if (!string.IsNullOrEmpty(causeAndConfig))
                {
                    string remedy = ProcessAdapterRemedy();
                    // The space is added even when the remedy is empty, which leaves a trailing
                    // space after the cause text.
                    return causeAndConfig + " " + remedy;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Initializes a new instance of the DualAdapterAlert class.
        /// </summary>
        /// <param name="data"></param>
        internal DualAdapterAlert(ushort[] data) : base(data) { }

        private string ProcessDualAdapterCause()
        {
            string result = string.Empty;
            // The combined case is tested first, so a system-minimum bit together with an
            // express-charge bit gives one sentence. For example, cause 36 is
            // DockAdapterBelowSystemMinimum (4) plus NotebookAdapterBelowMinimumForExpressCharge
            // (32). It passes both checks, and because a dock bit is set, the dock adapter name
            // fills the format.
            if (Cause.HasFlag(DualAdapterCause.DockAdapterBelowSystemMinimum) || Cause.HasFlag(DualAdapterCause.NotebookAdapterBelowSystemMinimum))
            {
                if (Cause.HasFlag(DualAdapterCause.DockAdapterBelowMinimumForExpressCharge) || Cause.HasFlag(DualAdapterCause.NotebookAdapterBelowMinimumForExpressCharge))
                {
                    string category = (Cause.HasFlag(DualAdapterCause.DockAdapterBelowMinimumForExpressCharge) || Cause.HasFlag(DualAdapterCause.DockAdapterBelowSystemMinimum)) ? StringFinder.CategoryToString(UserMessageCategory.DockAdapter) : StringFinder.CategoryToString(UserMessageCategory.NotebookAdapter);
                    result = string.Format(StringFinder.FindStringResource("BelowMinimumForSystemAndExpressCharge"), category);
                    return result;
                }
            }
            // Single conditions are checked in priority order: express charge, then system
            // minimum, then unknown adapter. A value holding only DualAdapterError or
            // PowerIsFromNotebookAdapter matches none of them and returns empty, which suppresses
            // the message.
            if (Cause.HasFlag(DualAdapterCause.DockAdapterBelowMinimumForExpressCharge) || Cause.HasFlag(DualAdapterCause.NotebookAdapterBelowMinimumForExpressCharge))
            {
                string category = Cause.HasFlag(DualAdapterCause.DockAdapterBelowMinimumForExpressCharge) ? StringFinder.CategoryToString(UserMessageCategory.DockAdapter) : StringFinder.CategoryToString(UserMessageCategory.NotebookAdapter);
                result = string.Format(StringFinder.FindStringResource(AdapterCause.BelowMinimumForExpressCharge), category);
            }
            else if (Cause.HasFlag(DualAdapterCause.DockAdapterBelowSystemMinimum) || Cause.HasFlag(DualAdapterCause.NotebookAdapterBelowSystemMinimum))
            {
                // Unlike the other branches, this resource is used unformatted, so no adapter name
                // is inserted.
                result = StringFinder.FindStringResource(AdapterCause.BelowSystemMinimum);
            }
            else if (Cause.HasFlag(DualAdapterCause.DockAdapterUnknown) || Cause.HasFlag(DualAdapterCause.NotebookAdapterUnknown))
            {
                string category = (Cause.HasFlag(DualAdapterCause.DockAdapterUnknown)) ? StringFinder.CategoryToString(UserMessageCategory.DockAdapter) : StringFinder.CategoryToString(UserMessageCategory.NotebookAdapter);
                result = string.Format(StringFinder.FindStringResource(AdapterCause.AdapterUnknown), category);
            }
            return result;
        }
    }
}
