/*
 * Keeps the WPF theme in step with a UITheme integer stored under a per-user registry key. The
 * constructor picks the key and starts a RegistryWatcher on it, so change events can arrive before
 * Load is first called. Load maps the stored value to ClientTheme and stages the matching
 * resources on the dispatcher. The watcher handler calls Load only when the stored value names a
 * different defined theme, and Save writes the value and then loads it.
 */
using System;
using System.IO;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.ResourceManager;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Interfaces;
using BELVEDOR.Systray.Interfaces;

namespace BELVEDOR.SystrayCore
{
    public sealed class SystrayTheme : IClientTheme, IDisposable
    {
        private readonly string productRegKey;
        private readonly IRegistryCurrentUser registryWrapperCurrentUser = RegistryWrapper.CurrentUser;
        private readonly RegistryWatcher _registryWatcher;
        private bool _disposed;
        private IResourceManager _resourceManager;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly ILog _log;

        public SystrayTheme(IThickClientDetails thickClientDetails, IFormApplication formApplication, ILogFactory logFactory, IDispatcherWrapper dispatcherWrapper)
        {
            // Thick-client details win when their key is non-null; the first
            // IxvilixThickClientDetails constructor leaves it null, so the form application's
            // ProductRegKey is used instead.
            if (thickClientDetails != null && thickClientDetails.ThickClientProductRegKey != null)
            {
                productRegKey = thickClientDetails.ThickClientProductRegKey;
            }
            else
            {
                productRegKey = formApplication.ProductRegKey;
            }
            _log = logFactory.CreateLogger("SysTheme", typeof(SystrayTheme));
            _dispatcherWrapper = dispatcherWrapper;
            // Joins the hive name and the product key with a backslash into the full path the
            // watcher needs, while the reads and writes below use the product key alone.
            var regPath = Path.Combine(registryWrapperCurrentUser.Hive, productRegKey);

            _log?.Info($"{nameof(SystrayTheme)} - Registry path - {regPath} is being watched by RegistryWatcher");
            _registryWatcher = new RegistryWatcher(regPath);
            _registryWatcher.Changed += RegistryWatcher_Changed;
            _registryWatcher.Start();
        }

        public ClientTheme CurrentTheme { get; private set; }

        private void RegistryWatcher_Changed(object sender, EventArgs e)
        {
            // A missing value reads as the default 0, and a value outside ClientTheme is ignored.
            // When an event arrives after Save's own Load, the value already equals CurrentTheme
            // and nothing is reloaded.
            var theme = registryWrapperCurrentUser.GetRegKeyInt(productRegKey, "UITheme", 0);
            if (Enum.IsDefined(typeof(ClientTheme), theme)
                && (ClientTheme)Enum.ToObject(typeof(ClientTheme), theme) != CurrentTheme)
            {
                _log?.Info($"{nameof(RegistryWatcher_Changed)} - Theme changed from {CurrentTheme} to {(ClientTheme)Enum.ToObject(typeof(ClientTheme), theme)}");
                Load();
            }
        }

        public void Load()
        {
            try
            {
                var theme = registryWrapperCurrentUser.GetRegKeyInt(productRegKey, "UITheme", 0);

                // An undefined stored value leaves CurrentTheme as it was, so the previous theme
                // is applied again.
                if (Enum.IsDefined(typeof(ClientTheme), theme))
                {
                    CurrentTheme = (ClientTheme)Enum.ToObject(typeof(ClientTheme), theme);
                }

                _dispatcherWrapper.Invoke(() =>
                {
                    // Created once, inside the dispatcher call, so the manager is built on the
                    // dispatcher's thread.
                    _resourceManager ??= new ResourceManager(true);
                    switch (CurrentTheme)
                    {
                        case ClientTheme.Light:
                            _resourceManager.UseLightTheme().StageAndCommitResources();
                            break;
                        case ClientTheme.Dark:
                            _resourceManager.UseDarkTheme().StageAndCommitResources();
                            break;
                        // Any other defined value falls back to the application theme.
                        default:
                            _resourceManager.UseAppTheme().StageAndCommitResources();
                            break;
                    }
                    _log?.Info($"{nameof(Load)} - ResourceManager Theme changed to {CurrentTheme}");
                });
            }
            catch (Exception e)
            {
                // Exceptions from reading the registry or applying resources are logged and
                // swallowed, so callers such as the watcher handler see no failure.
                _log?.Error(e, $"{nameof(Load)} - Exception loading {CurrentTheme} theme");
            }
        }

        public void Save(ClientTheme theme)
        {
            // Convert.ToInt32 gives the enum's underlying integer, the same form that Load reads
            // back.
            registryWrapperCurrentUser.SetRegKeyInt(productRegKey, "UITheme", Convert.ToInt32(theme));
            _log?.Info($"{nameof(Save)} - {theme} theme saved to registry");
            Load();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            return;
        }

        /// <summary>
        /// Releases only the watcher, detaching its handler first so no event reaches a disposed
        /// object; repeat calls return early.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (_registryWatcher != null)
                {
                    _registryWatcher.Changed -= RegistryWatcher_Changed;
                    _registryWatcher.Dispose();
                }
            }

            _disposed = true;
        }
    }
}
