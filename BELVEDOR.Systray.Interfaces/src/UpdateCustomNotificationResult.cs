using System.Collections.Generic;
using Microsoft;

namespace BELVEDOR.Systray.Interfaces
{
    /// <summary>
    /// Contains key value pair to update in notification UI
    /// </summary>
    public class UpdateCustomNotificationResult
    {
        /// <summary>
        /// Key value pair to replace in notification UI
        /// </summary>
        public Dictionary<string, string> BindValues { get; }

        /// <summary>
        /// Plugin must create result for update custom notification with this constructor
        /// </summary>
        /// <param name="bindValues">Key value pair of PH tags that need to be replaced in notification UI</param>
        public UpdateCustomNotificationResult(Dictionary<string, string> bindValues)
        {
            // Unlike the new-notification result, the update result requires a dictionary; an
            // empty one is accepted and means nothing to replace.
            Requires.NotNull(bindValues, nameof(bindValues));

            // The caller's dictionary is stored as is, so later changes to it are visible through
            // BindValues.
            BindValues = bindValues;
        }
    }
}
