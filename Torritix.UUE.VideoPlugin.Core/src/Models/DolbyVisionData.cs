using System.Collections.Generic;

namespace Torritix.UUE.VideoPlugin.Core.Models
{
    /// <summary>
    /// DolbyVisionData class for fetching list of Modes and current mode details
    /// </summary>
    public class DolbyVisionData
    {
        /// <summary>
        /// Dolby Vision Data constructor
        /// </summary>
        public DolbyVisionData(IList<string> modes, int selectedMode)
        {
            // The list is stored as passed and not copied, so changes made by the caller show
            // through Modes.
            Modes = modes;
            // An index into the mode list as reported by the service, not a mode name.
            SelectedMode = selectedMode;
        }

        /// <summary>
        /// Dolby Vision Modes list
        /// </summary>
        public IList<string> Modes { get; }

        /// <summary>
        /// Selected Mode for Dolby Vision
        /// </summary>
        public int SelectedMode { get; }
    }
}
