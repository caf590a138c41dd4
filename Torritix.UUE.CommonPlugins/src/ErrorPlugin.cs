/*
 * ErrorWindowPlugin with no added behavior: the constructor hands both dependencies straight to
 * the base class, which supplies all of the plugin's logic.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.UICommon.ErrorWindowPlugin;
using BELVEDOR.ThickClient.Interfaces;

namespace Torritix.UUE.CommonPlugins
{
    [ExcludeFromCodeCoverage]
    public class ErrorPlugin : ErrorWindowPlugin
    {
        public ErrorPlugin(IShowPluginManager showPluginManager, ILogFactory logFactory)
                   : base(showPluginManager, logFactory)
        {

        }
    }
}
