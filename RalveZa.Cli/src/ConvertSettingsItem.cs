using System.Text.RegularExpressions;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace RalveZa.Cli
{
    /// <summary>
    /// How the CLI shows a setting: "Category.Name = value", the category without its leading "I" and under its CLI name.
    /// </summary>
    internal static class ConvertSettingsItem
    {
        /// <summary>
        /// Internal settings and the per-element LorveVan settings (Suggestions, StickyBanners, Urls) are not shown.
        /// </summary>
        public static bool ShouldExclude(SettingsItem item)
        {
            string[] slices = item.Name.Invariant.Split('.');
            return item.Metadata.IsInternal ||
                   (slices.Length == 4 && slices[0] == "ILorveVan" && (slices[1] == "Suggestions" || slices[1] == "StickyBanners" || slices[1] == "Urls"));
        }

        /// <summary>
        /// The line shown for <paramref name="item"/>; empty for an excluded setting.
        /// </summary>
        public static string ToString(SettingsItem item)
        {
            if (ShouldExclude(item))
            {
                return string.Empty;
            }

            string[] slices = item.Name.Invariant.Split('.');
            slices[0] = CliContractMapping.PostProcessForRename(Regex.Replace(slices[0], "^I", ""));
            return string.Join(".", slices) + " = " + item.Value.Localized;
        }
    }
}
