/*
 * Rethrows the captured exception with its original stack trace. Throw never returns, so the
 * return statement is never reached.
 */
using System;
using System.Runtime.ExceptionServices;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    static public class System_Runtime_ExceptionServices_ExceptionDispatchInfo
    {
        static public Exception? ReThrow(this ExceptionDispatchInfo objThis)
        {
            objThis.Throw();

            return objThis.SourceException;
        }
    }
}
