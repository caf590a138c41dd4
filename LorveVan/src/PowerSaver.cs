/*
 * Turns the native effective-power-mode notification into a managed static event. Subscription is
 * counted through the event accessors: adding the first handler registers with powrprof, and
 * removing the last handler unregisters. Native callbacks raise the private event with a null
 * sender and the mode as the argument.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;

namespace LorveVan
{
    public static class PowerSaver
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PowerSaver));

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate void EFFECTIVE_POWER_MODE_CALLBACK(PowerManager.EffectivePowerMode Mode, IntPtr Context);

        [DllImport("powrprof.dll")]
        private static extern uint PowerRegisterForEffectivePowerModeNotifications(uint Version, EFFECTIVE_POWER_MODE_CALLBACK Callback, IntPtr Context, out IntPtr RegistrationHandle);

        [DllImport("powrprof.dll")]
        private static extern uint PowerUnregisterFromEffectivePowerModeNotifications(IntPtr RegistrationHandle);

        private static IntPtr _RegistrationHandle;
        /// <summary>
        /// Kept in a static field so the delegate handed to native code is not garbage collected
        /// while the registration is active.
        /// </summary>
        private static EFFECTIVE_POWER_MODE_CALLBACK _Callback = null;

        public static event EventHandler<PowerManager.EffectivePowerMode> EventOccurred
        {
            add
            {
                // Checked before the add, so registration happens only when going from no
                // subscribers to one.
                if (_EventOccurred == null)
                {
                    InitHandler();
                }
                _EventOccurred += value;
            }
            remove
            {
                _EventOccurred -= value;
                if(_EventOccurred == null)
                {
                    Dispose();
                }
            }
        }

        private static event EventHandler<PowerManager.EffectivePowerMode> _EventOccurred;

        [ExcludeFromCodeCoverage]
        private static void InitHandler()
        {
            _RegistrationHandle = default;
            _Callback = new EFFECTIVE_POWER_MODE_CALLBACK(PowerOverlyCallback);

            // The return code is only logged, so a failed registration leaves the event silent
            // without any error reaching subscribers.
            uint returnValue = PowerRegisterForEffectivePowerModeNotifications(1,
                _Callback,
                IntPtr.Zero,
                out _RegistrationHandle);


            _Logger.Info($"Power saver event start result={returnValue}");
        }

        [ExcludeFromCodeCoverage]
        private static void PowerOverlyCallback(PowerManager.EffectivePowerMode mode, IntPtr context)
        {
            // Runs on whatever thread the native code calls back on; handlers should not assume
            // the UI thread.
            _EventOccurred?.Invoke(null, mode);
        }

        [ExcludeFromCodeCoverage]
        private static void Dispose()
        {
            // A zero handle means there is nothing to unregister, so a repeated call does nothing.
            if (_RegistrationHandle != IntPtr.Zero)
            {
                PowerUnregisterFromEffectivePowerModeNotifications(_RegistrationHandle);
                _RegistrationHandle = IntPtr.Zero;
            }
        }
    }
}
