/*
 * Plain settings model carrying a single setting name, excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Collaboration.Models
{
    [ExcludeFromCodeCoverage]
    public class CollaborationRefreshSettings
    {
        public string SettingName { get; set; }
    }

}
