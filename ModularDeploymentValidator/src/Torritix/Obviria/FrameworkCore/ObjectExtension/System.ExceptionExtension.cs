using System;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
  /// <summary>
  /// Extension methods for base .Net Exception and AggregateException classes
  /// </summary>
  public static class System_Exception
  {
    ///<summary>
    ///Extension method to determine the exception type and fetch an Exception derived object
    ///</summary>
    ///<remarks>
    ///Exception handlers can only handle specific exception types. For example, HttpRequestException and AggregateException are two
    ///separate classes so a HttpRequestException cannot be handled properly if the exception occurs within a Task. To solve this
    ///problem the .OfType method was introduced to grab the underlying exception from within an AggregateException. The Lambda statement
    ///then becomes an extension of the exception structure and allows filtering
    ///
    ///Example:
    ///
    ///     catch(Exception objError)
    ///     {
    ///       objError.OfType{Exception}().And(val => val is HttpRequestException && val.InnerException  is Exception); 
    ///     }
    ///</remarks>
    ///<param name="objThis">.Net Exception or AggregateException object</param>
    ///<typeparam name="T">Exception or a derived Exception</typeparam>
    ///<returns>Structure containing underlying exception</returns>
    public static ExceptionContainer<T> OfType<T>(this Exception objThis) where T : Exception
    {
      // Try to assign directly what was passed in
      T objException = objThis as T;

      // If what was passed in inherits from Exception then just return the object
      if (objException != null)
      {
        // A direct match wins, so an AggregateException is unwrapped only when it is not itself a
        // T.
        return new ExceptionContainer<T>(objException);
      }

      // If what was passed in inherits from AggregrateException then get the underlying exception
      AggregateException objAggregateException = objThis as AggregateException;
      if (objAggregateException != null)
      {
        // Flatten merges nested aggregates, but InnerException yields only the first inner
        // exception, so a T later in the list is not found.
        objException = objAggregateException.Flatten().InnerException as T;
      }
      // objException is null here when nothing matched, which gives a container whose Exists is
      // false.
      return new Torritix.Obviria.FrameworkCore.ObjectExtension.ExceptionContainer<T>(objException);
    }

    /// <summary>
    /// Extension method to check if exception has a specified inner exception type
    /// </summary>
    /// <typeparam name="T">Exception or a derived Exception</typeparam>
    /// <param name="exception">Exception returned by a call to another method</param>
    /// <param name="output">Reference to the specific exception to handle that we've found</param>
    /// <returns>Boolean true (and output reference to T), or false</returns>
    public static bool Contains<T>(this Exception exception, out T output)
       where T : Exception
    {
      // The InnerException chain is walked starting at the exception itself. For
      // AggregateException only its first inner exception is followed, and the walk stops at a
      // null exception.
      for (; exception != null; exception = exception.InnerException)
      {

        var current = exception.GetType();
        // IsAssignableFrom lets subclasses of T match, not only T exactly.
        if (typeof(T).IsAssignableFrom(current))
        {
          output = (T)exception;
          return true;
        }
      }
      // On failure output is set to null, since T is a reference type.
      output = default(T);
      return false;
    }

    /// <summary>
    /// Extension method to check if exception has a specified inner exception type
    /// </summary>
    /// <typeparam name="T">Exception or a derived Exception</typeparam>
    /// <param name="exception">Exception returned by a call to another method</param>
    /// <returns>Boolean true or false</returns>
    public static bool Contains<T>(this Exception exception)
       where T : Exception
    {
      return exception.Contains<T>(out _);
    }

    /// <summary>
    /// Extension method to re-throw an exception and preserve the original exception information including callstack
    /// </summary>
    /// <param name="objThis">The exception object being acted upon</param>
    /// <returns>The exception object being acted upon</returns>
    public static Exception ReThrow(this Exception objThis)
    {
      // Capturing with ExceptionDispatchInfo keeps the original stack trace and adds the rethrow
      // point to it.
      var objErrorInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(objThis);
      objErrorInfo.Throw();
      // This line is never reached because Throw always throws. The return type only lets callers
      // write "throw ex.ReThrow();" to satisfy flow analysis.
      return objErrorInfo.SourceException;
    }
  }
}
