using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Torritix.Client.Framework.Common
{
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8,
    }

    /// <summary>
    /// Raises <see cref="Changed"/> when the key (full path with hive, e.g. HKEY_LOCAL_MACHINE\SOFTWARE\...) or
    /// its subtree changes, watched with RegNotifyChangeKeyValue on a background thread. Where the key cannot be
    /// opened or watched, the thread ends and no change is raised.
    /// </summary>
    public class RegistryWatcher : IDisposable
    {
        private readonly string _path;
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private Thread _thread;

        public RegistryWatcher(string path)
        {
            _path = path;
        }

        public RegistryWatcher(RegistryKey key) : this(key?.Name)
        {
        }

        public RegChangeNotifyFilter Filter { get; set; } = RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Value;

        public event EventHandler Changed;

        public event ErrorEventHandler Error;

        public void Start()
        {
            if (_thread != null)
            {
                return;
            }

            _stop.Reset();
            _thread = new Thread(Watch) { IsBackground = true, Name = "RegistryWatcher" };
            _thread.Start();
        }

        public void Stop()
        {
            _stop.Set();
            _thread?.Join(1000);
            _thread = null;
        }

        private void Watch()
        {
            try
            {
                int separator = _path.IndexOf('\\');
                using RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using RegistryKey key = root.OpenSubKey(_path.Substring(separator + 1));
                if (key == null)
                {
                    return;
                }

                using AutoResetEvent changed = new AutoResetEvent(false);
                while (true)
                {
                    int result = RegNotifyChangeKeyValue(key.Handle, true, Filter, changed.SafeWaitHandle, true);
                    if (result != 0 || WaitHandle.WaitAny(new WaitHandle[] { _stop, changed }) == 0)
                    {
                        return;
                    }

                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                // No registry here: nothing to watch.
                Error?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(SafeRegistryHandle hKey, bool watchSubtree, RegChangeNotifyFilter notifyFilter, SafeWaitHandle hEvent, bool asynchronous);

        public void Dispose()
        {
            Stop();
            _stop.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
