using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.VideoPlugin.Core.Models
{
    /// <summary>
    /// Color and display profile object.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ColorAndDisplayProfile
    {
        /// <summary>
        /// Color profile mode default mode.
        /// </summary>
        public ColorProfileMode DefaultMode { get; set; }

        /// <summary>
        /// Determines whether application color enabled or not.
        /// </summary>
        public bool IsApplicationColorEnabled { get; set; }

        /// <summary>
        /// Determines the current display.
        /// </summary>
        public int CurrentDisplay { get; set; }
        
        /// <summary>
        /// Device name of the current display.
        /// </summary>
        public string CurrentDisplayDeviceName { get; set; }

        /// <summary>
        /// Determines the total display count.
        /// </summary>
        public int TotalDisplayCount { get; set; }

        /// <summary>
        /// Determines whether Internal panel selected.
        /// </summary>
        public bool IsInternalPanelSelected { get; set; }

        /// <summary>
        /// Determines whether Device is duplicated.
        /// </summary>
        public bool IsDeviceDuplicated { get; set; }

        /// <summary>
        /// Display ids with their color profile modes.
        /// </summary>
        public Dictionary<int, IList<ColorProfileMode>> DisplayIdWithModes { get; set; }

        /// <summary>
        /// application profile lists.
        /// </summary>
        public List<AppProfile> AppProfilesList { get; set; } = [];
    }

    /// <summary>
    /// App Profile Model
    /// </summary>
    public class AppProfile
    {
        /// <summary>
        /// App Id
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// App Full Name
        /// </summary>
        public string AppFullName { get; set; }

        /// <summary>
        /// App Display Name
        /// </summary>
        public string AppDisplayName { get; set; }

        /// <summary>
        /// Selected Profile 
        /// </summary>
        public ColorProfileMode Mode { get; set; }
    }

    /// <summary>
    /// Color profile feature mode.
    /// </summary>
    public class ColorProfileFeature
    {
        /// <summary>
        /// VCP id.
        /// </summary>
        public int VCPId { get; set; }

        /// <summary>
        /// VCP name.
        /// </summary>
        public string VCPName { get; set; }

        /// <summary>
        /// Min value.
        /// </summary>
        public int Min { get; set; }

        /// <summary>
        /// Max value.
        /// </summary>
        public int Max { get; set; }

        /// <summary>
        /// Current value.
        /// </summary>
        public int CurrentValue { get; set; }

        /// <summary>
        /// Default value.
        /// </summary>
        public int DefaultValue { get; set; }

        /// <summary>
        /// Color profile overrides ToString method.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Color profile mode detail.
    /// </summary>
    public class ColorProfileMode
    {
        /// <summary>
        /// Id of color profile mode.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Name of color profile mode.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Color profile mode feature.
        /// </summary>
        public IEnumerable<ColorProfileFeature> Features { get; set; }

        /// <summary>
        /// Selected profile mode
        /// </summary>
        public bool Selected { get; set; }
    }
}
