/*
 * Runs a MonitorListener form inside its own Windows Forms message loop on a dedicated thread that
 * can be started and stopped repeatedly. StartEventListener creates the thread and records it as
 * the current pump thread under _Lock. The thread then publishes its ApplicationContext under the
 * same lock. CloseEventListener later asks that context to exit and resets the shared state so a
 * new start is possible.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions;

public static class MonitorEventsListener
{
    //********************************************************************************************
    // NAMING CONVENTIONS
    // Variable Prefix: Underscore (_)
    // Global Variable Prefix: Underscore (_)
    // Static Variable Prefix: Underscore (_)
    //
    // Constant Prefix: Underscore (_)
    // Static Constant Prefix: Underscore (_)
    //********************************************************************************************

    #region variable declaration

    private static readonly ILog _Logger = LogManager.GetLogger(typeof(MonitorEventsListener));
    /// <summary>
    /// Set by StartEventListener and reset only by CloseEventListener. While it is true, further
    /// starts return early, even if the pump thread has already ended after an exception.
    /// </summary>
    private static bool _isStarted = false;
    private static object _Lock = new object();
    private static ApplicationContext _Context;
    private static Thread _PumpThread;

    #endregion

    #region Configuration

    private static void RunMessagePump()
    {
        try
        {
            using (var monitorListener = new MonitorListener())
            using (var context = new ApplicationContext(monitorListener))
            {
                lock(_Lock)
                {
                    // StartEventListener holds _Lock while starting this thread, so _PumpThread is
                    // already set when this check runs. It differs only if a close cleared it or a
                    // later start replaced it first. In that case the loop never starts and the
                    // listener is disposed.
                    if (_PumpThread != Thread.CurrentThread)
                        return;
                    // Published so CloseEventListener can call ExitThread. Application.Run blocks
                    // until that happens or the form closes.
                    _Context = context;
                }
                //*************************************************
                // Creating a new Application Context
                // Starting the Windows Message Loop
                //*************************************************
                Application.Run(context);
            }
        }
        catch (Exception ex)
        {
            _Logger.Error(ex);
        }
    }

    #endregion

    #region public methods

    public static void StartEventListener()
    {
        lock(_Lock)
        {
            try
            {
                if (_isStarted)
                    return;
                
                Thread monitorEventListener = new Thread(RunMessagePump);
                _PumpThread = monitorEventListener;
                monitorEventListener.Start();

                _Logger.Info($"start monitor display");
                _isStarted = true;
            }
            catch (Exception ex)
            {
                _Logger.Error($"StartEventListener throw", ex);
            }
        }
    }

    public static void CloseEventListener()
    {
        // Closing is queued to the thread pool, so the call returns before the loop has exited.
        // _Context is cleared once the loop has been told to exit.
        Task.Run(() => { lock(_Lock)
            {
                try
                {
                    // If the pump thread has not yet published its context, this does nothing.
                    // Clearing _PumpThread then makes that thread return before it runs the loop.
                    _Context?.ExitThread();
                    _Context = null;
                    _PumpThread = null;
                    _Logger.Info("Form thread exit.");
                    _isStarted = false;
                }
                catch (Exception ex)
                {
                    _Logger.Error($"CloseEventListener throw", ex);
                }
            } });
    }

    #endregion
}
