using System.Windows.Input;

namespace Torritix.UUE.HeadlessModePlugin.UI.Interfaces
{
    /// <summary>
    /// IHeadlessModeTakeOverViewModel
    /// </summary>
    public interface IHeadlessModeTakeOverViewModel
    {
        /// <summary>
        /// Close
        /// </summary>
        ICommand Close { get; set; }
    }
}
