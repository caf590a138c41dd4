/*
 * Produces the message for an alert about one adapter, either notebook or dock. The alert
 * category's display name is inserted into the cause text, and the shared adapter remedy is
 * appended only when that cause text is non-empty.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    /// <summary>
    /// Generates reports of power adapter conditions reported by BIOS
    /// </summary>
    internal class SingleAdapterAlert : AdapterAlert
    {
        /// <summary>
        /// Initializes a new instance of the SingleAdapterAlert class.
        /// </summary>
        /// <param name="data"></param>
        internal SingleAdapterAlert(ushort[] data) : base(data) { }

        public override string Message
        {
            get
            {
                string causeAndConfig = ProcessSingleAdapterCause();
                if (!string.IsNullOrEmpty(causeAndConfig))
                {
                    string remedy = ProcessAdapterRemedy();
                    return string.Format("{0} {1}", causeAndConfig, remedy);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The category name comes from word 0, which ParseData maps to this class only for
        /// NotebookAdapter or DockAdapter. Cause 6 (BelowSystemMinimum 2 plus
        /// BelowMinimumForExpressCharge 4) selects the combined resource; any other value looks up
        /// the resource for the cause value itself.
        /// </summary>
        private string ProcessSingleAdapterCause()
        {
            string result = string.Empty;
            string category = StringFinder.CategoryToString(Category);
            result = string.Format(StringFinder.FindStringResource(Cause), category);
            if (Cause.HasFlag(AdapterCause.BelowSystemMinimum) && Cause.HasFlag(AdapterCause.BelowMinimumForExpressCharge))
            {
                result = string.Format(StringFinder.FindStringResource("BelowMinimumForSystemAndExpressCharge"), category);
            }
            else
            {
                result = string.Format(StringFinder.FindStringResource(Cause), category);
            }
            return result;
        }
    }
}
