namespace Torritix.UUE.RunasAdminPlugin.UI;

using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CoreCommon.Configurations;
using Torritix.UUE.UICommon.Base;
using Torritix.UUE.RunasAdminPlugin.UI.ViewModels;
using Torritix.UUE.RunasAdminPlugin.UI.Interfaces;
using Microsoft;
using Microsoft.Extensions.DependencyInjection;
using Torritix.UUE.RunasAdminPlugin.UI.Helpers;
using BELVEDOR.ThickClient.Interfaces;

/// <summary>
/// Console plugin that shows the run-as-administrator page when the process runs elevated.
/// </summary>
[Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.Console)]
[Descriptor(Description = Description)]
[Publisher(Name = Name, Support = Support)]
[ExcludeFromCodeCoverage]
[SuppressMessage("Design", "CA1001: Types that own disposable fields should be disposable", Justification = "This type should not be disposed and persists through the life of the process.")]
[SuppressMessage("Design", "CA1724: Names should not match namespaces", Justification = "Since name is required to be same as the appliation name, we needs to suppress it")]
public class RunasAdminPlugin : IConsolePlugin, IFrameworkPlugin, IConsoleTakeoverPagePlugin, IThickClientPlugin, IConsolePagePlugin, IConsoleStartStopPlugin, IConsolePluginCanCancel
{
    /// <summary>
    /// Plugin Id
    /// </summary>
    private const string PluginId = "{5D1991FA-4B57-4C8A-9C8D-9D47AEAC6E3A}";

    /// <summary>
    /// Plugin Name
    /// </summary>
    private const string PluginName = "RunasAdmin plugin";

    /// <summary>
    /// PluginVersion
    /// </summary>
    private const string PluginVersion = "1.0.0.0";

    /// <summary>
    /// Plugin description
    /// </summary>
    private const string Description = "Thick client RunasAdmin plugin";

    /// <summary>
    /// The plugin name and logger suffix.
    /// </summary>
    private const string Name = "RunasAdmin";

    /// <summary>
    /// Thick client team contact information for support
    /// </summary>
    private const string Support = "Contact Torritix Optimizer Team";

    /// <summary>
    /// The logger suffix.
    /// </summary>
    private const string RunasAdminLog = "RunasAdmin";

    /// <summary>
    /// The home page plugin
    /// </summary>
    private readonly IHomePagePluginPrioritization _homePagePlugin;

    /// <summary>
    /// The window layout.
    /// </summary>
    private readonly IWindowLayout _windowLayout;

    /// <summary>
    /// The log
    /// </summary>
    private readonly ILog _log;

    /// <summary>
    /// SubAgent utility instance
    /// </summary>
    private readonly ISubAgentUtils _subAgentUtils;

    /// <summary>
    /// Initializes a new instance of the <see cref="RunasAdminPlugin"/> class.
    /// </summary>
    /// <param name="homePagePlugin"> homepage plugin reference </param>
    /// <param name="windowLayout"> windowLayout reference</param>
    /// <param name="logFactory">The log factory</param>
    public RunasAdminPlugin(IHomePagePluginPrioritization homePagePlugin, IWindowLayout windowLayout, ILogFactory logFactory)
    {
        // Null arguments throw here, so every later use of these fields can assume a value.
        Requires.NotNull(homePagePlugin, nameof(homePagePlugin));
        Requires.NotNull(windowLayout, nameof(windowLayout));
        Requires.NotNull(logFactory, nameof(logFactory));

        _homePagePlugin = homePagePlugin;
        _windowLayout = windowLayout;

        // The logger is made before SubAgentUtils because that helper writes its registry failures
        // to this same logger.
        _log = logFactory.CreateLogger(RunasAdminLog, typeof(RunasAdminPlugin));
        _subAgentUtils = new SubAgentUtils(_log);
    }

    #region IConsolePagePlugin implementations

    /// <summary>
    /// Gets the page header text.
    /// </summary>
    public string HeaderText => "Run as Admin";

    /// <summary>
    /// Gets the type of the page.
    /// </summary>
    public Type PageType => typeof(Views.RunasAdminView);

    #endregion

    #region IFrameworkPlugin methods

    /// <summary>
    /// Called when [start plugin].
    /// </summary>
    public void OnStartPlugin()
    {
        // Initialize runs on every start, before the elevation check, so the view model container
        // exists even when the page is never queued.
        Initialize();
        // The page is queued only when the process is an administrator with a full elevated token;
        // a limited token leaves the home screen unchanged.
        if (IsRunningPrivileged())
        {
            // Queued at priority 2 on the home page so this page takes over the home screen when
            // elevated.
            _homePagePlugin.Enqueue(new PrioritizedShowPlugin(this, "priority"), 2);
            _log.Info("OnStartPlugin: Running as administrator: " + bool.TrueString);
        }
    }

    /// <summary>
    /// Called when [stop plugin].
    /// </summary>
    public void OnStopPlugin()
    {

    }

    #endregion IFrameworkPlugin methods

    #region IConsolePluginCanCancel implementation

    /// <summary>
    /// Method that is called by the console to determine if it is okay to continue with the specified action.
    /// </summary>
    /// <param name="cancelOperation"> navigation event</param>
    public bool ShouldCancelOperation(CancelOperationBase cancelOperation)
    {
        // Only navigation can be blocked here; every other operation falls through and returns
        // false.
        if (cancelOperation is CancelOperationNavigation navigation)
        {
            // Leaving this page is always cancelled, which keeps the user on it once it is shown.
            if (navigation.ActivePlugin is RunasAdminPlugin)
            {
                return true;
            }

            // Entering this page hides the right content area of the masthead; the null check
            // covers layouts without one.
            if (navigation.TargetPlugin is RunasAdminPlugin && _windowLayout.Masthead is not null)
            {
                _windowLayout.Masthead.CustomContentAreaRightVisible = false;
            }
        }

        // On application close, an elevated process asks the tray agent to restart; close itself
        // is never cancelled.
        if (cancelOperation is CancelOperationApplicationClose && IsRunningPrivileged())
        {
            _subAgentUtils.RestartSystray();
        }

        return false;
    }

    #endregion IConsolePluginCanCancel implementation

    private void Initialize()
    {
        // Application data setup runs first so it is ready before the view model can be created.
        new ApplicationDataSetup().Initialize();

        // A private container registers the shared logger and helper as singletons and gives a new
        // view model on each resolve.
        var ioc = new Ioc();
        ioc.ConfigureServices(
            new ServiceCollection()
                .AddSingleton(_log)
                .AddSingleton(_subAgentUtils)
                .AddTransient<IRunasAdminViewModel, RunasAdminViewModel>()
                .BuildServiceProvider()
        );
        // The container is added to the shared IocContainer so the view can resolve
        // IRunasAdminViewModel.
        IocContainer.AddIoC(ioc);
    }

    /// <summary>
    /// Checks if the current process is running as privileged or not
    /// </summary>
    /// <returns>True, if run-as-admin. False otherwise</returns>
    private bool IsRunningPrivileged()
    {
        using var identity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(identity);
        // Administrator role alone is not enough: a split token under UAC still reports the role,
        // so the elevation type must also be Full.
        return principal.IsInRole(WindowsBuiltInRole.Administrator) && TOKEN_ELEVATION_TYPE.TokenElevationTypeFull == GetElevationType(System.Diagnostics.Process.GetCurrentProcess());
    }

    private TOKEN_ELEVATION_TYPE GetElevationType(System.Diagnostics.Process process)
    {
        const uint TOKEN_QUERY = 0x00000008;
        // Starts as Limited, so any failure to read the token counts as not elevated.
        var tokenElevationType = TOKEN_ELEVATION_TYPE.TokenElevationTypeLimited;
        var nativeInteropWrapper = new Torritix.Client.Framework.Security.NativeInteropWrapper();

        // Open the access token of the process.
        if (nativeInteropWrapper.OpenProcessTokenWrapper(process.Handle, TOKEN_QUERY, out var tokenHandle))
        {
            var tokenInfoLength = 0u;
            var tokenBuffer = System.IntPtr.Zero;

            try
            {
                // Call GetTokenInformation to get the required buffer size.
                _ = nativeInteropWrapper.GetTokenInformationWrapper(tokenHandle, Torritix.Client.Framework.Security.TOKEN_INFORMATION_CLASS.TokenElevationType,
                                                                   System.IntPtr.Zero, 0, out tokenInfoLength);
                tokenBuffer = System.Runtime.InteropServices.Marshal.AllocCoTaskMem((int)tokenInfoLength);

                // Get the information.
                if (nativeInteropWrapper.GetTokenInformationWrapper(tokenHandle, Torritix.Client.Framework.Security.TOKEN_INFORMATION_CLASS.TokenElevationType,
                                                                   tokenBuffer, tokenInfoLength, out tokenInfoLength))
                {
                    tokenElevationType = (TOKEN_ELEVATION_TYPE)System.Runtime.InteropServices.Marshal.ReadInt32(tokenBuffer);
                }
                else
                {
                    _log.Error($"{nameof(GetElevationType)}: Failed to get process token information ({System.Runtime.InteropServices.Marshal.GetLastWin32Error()}).");
                }
            }
            finally
            {
                // Runs even when the read fails, so the buffer is freed and the token handle
                // closed on every path.
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(tokenBuffer);
                nativeInteropWrapper.CloseHandleWrapper(tokenHandle);
            }
        }
        else
        {
            _log.Error($"{nameof(GetElevationType)}: Failed to open process token ({System.Runtime.InteropServices.Marshal.GetLastWin32Error()}).");
        }

        return tokenElevationType;
    }

}
