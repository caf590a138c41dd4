/*
 * Reads embedded manifest resources from the assembly that calls these methods, because
 * Assembly.GetCallingAssembly resolves the caller and not this library.
 */
using System.IO;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore
{
    public static class ApplicationManifest
    {
        public static Stream GetStream(string resourceName)
        {
            // Returns null when the name matches no resource; the caller owns the returned stream
            // and disposes it.
            return Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName);
        }

        public static string ReadAsString(string resourceName)
        {
            using (var stm = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stm != null)
                {
                    using (var sr = new StreamReader(stm))
                    {
                        return (sr.ReadToEnd());
                    }
                }

                throw (new ArgumentException("Invalid resource name \"" + resourceName + "\""));
            }
        }
    }
}
