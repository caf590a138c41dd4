/*
 * Installs, at most once per application domain, a handler for that domain's AssemblyResolve event
 * that looks for an unresolved assembly as a file in a fixed list of directories. Create stores
 * the single instance in the domain's data under a fixed key and subscribes its handler. A second
 * Create in the same domain throws. Dispose clears the key and unsubscribes, after which Create
 * may run again. The handler tries directories in list order and, within each, ".dll" before
 * ".exe", returning the first file that loads or null so the runtime's usual failure follows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    public sealed class AppDomainAssemblyResolver
    {
        private readonly List<string> _BinaryLookup;

        /// <summary>
        /// The sequence is copied into a list once, so each resolve walks the same snapshot; a null
        /// sequence throws here.
        /// </summary>
        private AppDomainAssemblyResolver(IEnumerable<string> binaryLookup)
        {
            var lstBinaryLookup = binaryLookup?.ToList();
            if (lstBinaryLookup == null)
            {
                throw new ArgumentNullException(nameof(binaryLookup));
            }

            _BinaryLookup = lstBinaryLookup;
        }

        private Assembly Domain_AssemblyResolve(object sender, ResolveEventArgs e)
        {
            // Only the simple name of the requested display name is used, so version, culture and
            // public key token play no part and any file with that name matches.
            var sAssembly = new AssemblyName(e.Name);

            // ReSharper disable once LoopCanBeConvertedToQuery
            // ReSharper disable once PossibleMultipleEnumeration
            foreach (var sBinaryPath in _BinaryLookup)
            {
                foreach (var sExtension in _ExtensionArray)
                {
                    var sFullName = Path.Combine(sBinaryPath, sAssembly.Name + sExtension);
                    if (File.Exists(sFullName))
                    {
                        // A file that exists but fails to load is passed over, and the search
                        // moves on to the next extension or directory.
                        try
                        {
                            return Assembly.LoadFile(sFullName);
                        }
                        catch (FileLoadException)
                        {
                        }
                        catch (FileNotFoundException)
                        {
                        }
                        catch (BadImageFormatException)
                        {
                        }
                    }
                }
            }

            return null;
        }

        public static void Create(IEnumerable<string> binaryLookup)
        {
            var appDomain = AppDomain.CurrentDomain;
            // This domain-data entry is the only record of the installed instance and is the state
            // Create and Dispose share.
            var asrObject = (AppDomainAssemblyResolver) appDomain.GetData("__AssemblyResolver");
            if (asrObject == null)
            {
                appDomain.SetData("__AssemblyResolver", asrObject = new AppDomainAssemblyResolver(binaryLookup));
                appDomain.AssemblyResolve += asrObject.Domain_AssemblyResolve;
            }
            else
            {
                throw new InvalidOperationException($"AppDomainAssemblyResolver was already assigned to \"{appDomain.FriendlyName}\" ({appDomain.Id}) app domain");
            }
        }

        /// <summary>
        /// Does nothing when no resolver is installed in the current domain.
        /// </summary>
        public static void Dispose()
        {
            var appDomain = AppDomain.CurrentDomain;
            var asrObject = (AppDomainAssemblyResolver) appDomain.GetData("__AssemblyResolver");
            if (asrObject != null)
            {
                appDomain.SetData("__AssemblyResolver", null);
                appDomain.AssemblyResolve -= asrObject.Domain_AssemblyResolve;
            }
        }

        /// <summary>
        /// Array order is the lookup preference within one directory.
        /// </summary>
        private static readonly string[] _ExtensionArray = new[] {".dll", ".exe"};
    }
}
