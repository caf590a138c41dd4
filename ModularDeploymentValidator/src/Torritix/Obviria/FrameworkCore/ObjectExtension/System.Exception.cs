using System;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
  /// <summary>
  /// Structure to hold an optionally available Exception
  /// </summary>
  /// <typeparam name="T">A class derived from Exception</typeparam>
  public struct ExceptionContainer<T> where T : Exception
  {
    /// <summary>
    /// Null means no exception is held, and default(ExceptionContainer&lt;T&gt;) is in that state
    /// too.
    /// </summary>
    private readonly T _Exception;

    ///<summary>
    ///Gets whether an Exception is available
    ///</summary>
    public bool Exists
    {
      get { return _Exception != null; }
    }

    /// <summary>
    /// Wrap an exception in an ExceptionContainer
    /// </summary>
    /// <param name="objException">Exception deried from .Net Exception</param>
    public ExceptionContainer(T objException)
    {
      _Exception = objException;
    }

    /// <summary>
    /// Used to filter for specific exception properties
    /// </summary>
    /// <param name="fnPredicate">Boolean Func to check exception properties</param>
    /// <returns>Returns true if predicate succeeds and Exception exists</returns>
    public bool And(Func<T, bool> fnPredicate)
    {
      // The predicate runs only when an exception is held, so it never receives null.
      return _Exception != null && fnPredicate(_Exception);
    }
  }
}
