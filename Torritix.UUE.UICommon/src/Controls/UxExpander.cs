using System.Windows.Controls;

namespace Torritix.UUE.UICommon.Controls
{
    /// <summary>
    /// The console's expander (styled by the pages that use it).
    /// </summary>
    public class UxExpander : Expander
    {
    }
}
