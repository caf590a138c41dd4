/*
 * Hosts one module in its own application domain and drives its lifetime through an embedded
 * container object created inside that domain. Load checks the path, creates the domain with the
 * module's directory as a lookup path, runs subclass-supplied initialization callbacks there,
 * creates TEmbeddedModuleContainer in that domain and asks it to load the module. The virtual On*
 * hooks let a subclass observe each stage and each failure. Unload reverses this: it unloads the
 * container, detaches the exception handler, unloads the domain and always ends with
 * ScheduleForRelease.
 */
using System;
using System.IO;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    public class AppDomainModuleContainer<TEmbeddedModuleContainer> : CustomLifetimeMarshalByRefObject
        where TEmbeddedModuleContainer : CustomLifetimeMarshalByRefObject, IEmbeddedModuleContainer
    {
        /// <summary>
        /// Null before Load and after Unload; Unload treats null as nothing to tear down.
        /// </summary>
        private AppDomain _AppDomain;

        public string AppDomainName => _AppDomain?.FriendlyName ?? string.Empty;

        public string ModulePathName { get; private set; }

        public string ModuleName { get; private set; }

        public Guid ModuleGuid => Container.ModuleGuid;

        protected TEmbeddedModuleContainer Container { get; private set; }

        protected AppDomainModuleContainer()
        {
        }

        /// <summary>
        /// Returns false without creating a domain when the name is empty or the file is missing,
        /// false when the container's Load returns false, and false after OnLoadException when any
        /// step throws. In the last two cases the domain and Container stay set, and a later Unload
        /// removes them.
        /// </summary>
        public bool Load(string modulePathName, string binaryRootPath, params string[] extraBinaryPathArray)
        {
            try
            {
                // Set before the checks, so both properties hold the attempted path even when Load
                // returns false.
                ModulePathName = modulePathName;
                ModuleName = Path.GetFileNameWithoutExtension(modulePathName);

                if (string.IsNullOrEmpty(ModuleName) || !File.Exists(modulePathName))
                {
                    return false;
                }

                OnLoading();

                // The domain is named after the module file without its extension.
                _AppDomain = AppDomainEx.CreateDomain(ModuleName, Path.GetDirectoryName(modulePathName), binaryRootPath, extraBinaryPathArray);
                _AppDomain.UnhandledException += Module_UnhandledException;

                // Callbacks run in array order inside the new domain, before the embedded
                // container exists.
                foreach (var fnInitialize in GetAppDomainInitializeDelegates())
                {
                    // ReSharper disable once PossibleNullReferenceException
                    _AppDomain.DoCallBack(fnInitialize);
                }

                var containerType = typeof(TEmbeddedModuleContainer);
                // Created in the child domain from the assembly that defines the type; as a
                // MarshalByRefObject it comes back as a proxy to that domain.
                var container = (TEmbeddedModuleContainer) _AppDomain.CreateInstanceAndUnwrap(containerType.Assembly.FullName, containerType.FullName);

                OnEmbeddedContainerReady(container);

                // Assigned before the container's Load, so ModuleGuid and Unload can reach it even
                // if that Load fails or throws.
                Container = container;
                if (container.Load(modulePathName))
                {
                    OnLoaded();
                    return true;
                }
            }
            catch (Exception ex)
            {
                OnLoadException(ex);
            }

            return false;
        }

        /// <summary>
        /// Container and domain failures are caught separately and reported to their own hooks, so
        /// an exception from the container still lets the domain be unloaded.
        /// </summary>
        protected void Unload(ModuleUnloadReason unloadReason)
        {
            try
            {
                if (_AppDomain == null)
                {
                    return;
                }

                OnUnloading();

                try
                {
                    if (Container != null)
                    {
                        Container.Unload(unloadReason);
                        Container = null;
                    }
                }
                catch (Exception ex)
                {
                    OnContainerUnloadException(ex);
                }

                try
                {
                    _AppDomain.UnhandledException -= Module_UnhandledException;
                    AppDomain.Unload(_AppDomain);
                }
                catch (Exception ex)
                {
                    OnAppDomainUnloadException(ex);
                }

                // Cleared even if AppDomain.Unload threw, so a repeated Unload only reaches
                // ScheduleForRelease.
                _AppDomain = null;

                OnUnloaded();
            }
            finally
            {
                // Runs on every path, including the early return when nothing was loaded.
                ScheduleForRelease();
            }
        }

        protected virtual void OnLoading()
        {
        }

        protected virtual void OnEmbeddedContainerReady(TEmbeddedModuleContainer container)
        {
        }

        protected virtual void OnLoaded()
        {
        }

        /// <summary>
        /// The default supplies no callbacks.
        /// </summary>
        protected virtual CrossAppDomainDelegate[] GetAppDomainInitializeDelegates()
        {
            return new CrossAppDomainDelegate[] { };
        }

        protected virtual void OnUnhandledException(Exception exception)
        {
        }

        protected virtual void OnLoadException(Exception exception)
        {
        }

        protected virtual void OnContainerUnloadException(Exception exception)
        {
        }

        protected virtual void OnAppDomainUnloadException(Exception exception)
        {
        }

        protected virtual void OnUnloading()
        {
        }

        protected virtual void OnUnloaded()
        {
        }

        /// <summary>
        /// Breaks into an attached debugger first; an exception object that is not an Exception is
        /// not passed on to OnUnhandledException.
        /// </summary>
        private void Module_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }

            if (e.ExceptionObject is Exception exception)
            {
                OnUnhandledException(exception);
            }
        }
    }
}
