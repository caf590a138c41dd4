/*
 * Reports whether any mobile broadband interface has an activated connection: it creates the
 * interface manager through COM from a fixed CLSID, walks its interfaces and returns true at the
 * first activated one. A COM error on one interface is traced and that interface skipped. Outside
 * that loop, the error code traced as the service not being started yields false; other exceptions
 * are traced and rethrown. No manager, no interfaces or no activated connection also yields false.
 */
using Interop.MbnApi;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Net
{
  internal static class MbnApi
  {
    internal static bool IsAnyWWANConnection()
    {
      try
      {
        // The very first call might case the Exception like:
        // "System.Runtime.InteropServices.COMException: The Mobile Broadband Network service has not been started"
        var mbnMgr = (Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("BDFEE05B-4418-11DD-90ED-001C257CCFF1"))) as IMbnInterfaceManager);
        // The as cast gives null when the object lacks IMbnInterfaceManager, which falls through
        // to false.
        if (mbnMgr != null)
        {
          IMbnInterface[] mbnInterfaces = mbnMgr.GetInterfaces();
          if (mbnInterfaces != null && mbnInterfaces.Length > 0)
          {
            foreach (var mbnInterface in mbnInterfaces)
            {
              try
              {
                var mbnConn = mbnInterface.GetConnection();
                string pProviderID;
                MBN_ACTIVATION_STATE state;
                mbnConn.GetConnectionState(out state, out pProviderID);
                if (state == MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED)
                {
                  // Atleast one WWAN connection is ACTIVATED
                  return true;
                }
              }
              catch (COMException ex)
              {
                Trace.WriteLine(ex);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        COMException mbnException = ex as COMException;
        if (mbnException != null)
        {
          if (mbnException.ErrorCode == unchecked((int)0x80070426L))
          {
            Trace.WriteLine("The Mobile Broadband Network service has not been started.");
          }
          else
          {
            Trace.WriteLine(mbnException);
            throw;
          }
        }
        else
        {
          Trace.WriteLine("Error checking WWAN Status");
          throw;
        }
      }

      return false;
    }
  }
}
