/*
 * Connects the static ApplicationData facade to a new UUEApplicationData instance when Initialize
 * is called.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Configurations
{
    [ExcludeFromCodeCoverage]
    public class ApplicationDataSetup : IApplicationDataSetup
    {
        public void Initialize()
        {
            ApplicationData.Initialize(new UUEApplicationData());
        }
    }
}
