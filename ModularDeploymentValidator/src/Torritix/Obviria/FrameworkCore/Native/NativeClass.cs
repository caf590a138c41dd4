/*
 * Wraps a native object living in unmanaged memory: NativeClass allocates a block the size of the
 * TUnmanaged struct and frees it on Dispose or finalization, while TestClass passes that pointer
 * to native functions. TestClass constructs the native object with a start state, exposes State,
 * and offers Add, Sub, Mul and Div that each forward one value and return the same instance so
 * calls can chain.
 */
using System;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Native
{
  public class NativeClass<TUnmanaged> : IDisposable where TUnmanaged : struct
  {
    protected IntPtr ClassPointer { get; }

    private bool _disposed;

    public NativeClass()
    {
      // AllocHGlobal leaves the block uninitialized; the derived constructor's native call runs
      // only after this allocation.
      var size = Marshal.SizeOf<TUnmanaged>();
      ClassPointer = Marshal.AllocHGlobal(size);
    }

    private void ReleaseUnmanagedResources()
    {
      Marshal.FreeHGlobal(ClassPointer);
    }

    protected virtual void Dispose(bool disposing)
    {
      // Memory is freed on both Dispose and finalization. Calling Dispose twice frees the
      // pointer only once, since the public Dispose marks it as already released.
      ReleaseUnmanagedResources();
    }

    public void Dispose()
    {
      if (_disposed)
        return;
      _disposed = true;
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    ~NativeClass()
    {
      Dispose(false);
    }
  }

  public sealed class TestClass : NativeClass<Interop.FrameworkCoreNative._TestClass>
  {
    public int State => Interop.FrameworkCoreNative.TestClass_State(ClassPointer);

    public TestClass(int state) : base()
    {
      Interop.FrameworkCoreNative.TestClass_TestClass(ClassPointer, state);
    }

    protected override void Dispose(bool disposing)
    {
      // The native teardown runs before base.Dispose so the pointer it receives still refers to
      // allocated memory.
      Interop.FrameworkCoreNative.TestClass__TestClass(ClassPointer);
      base.Dispose(disposing);
    }

    public TestClass Add(int value)
    {
      Interop.FrameworkCoreNative.TestClass_Add(ClassPointer, value);
      return this;
    }

    public TestClass Sub(int value)
    {
      Interop.FrameworkCoreNative.TestClass_Sub(ClassPointer, value);
      return this;
    }

    public TestClass Mul(int value)
    {
      Interop.FrameworkCoreNative.TestClass_Mul(ClassPointer, value);
      return this;
    }

    public TestClass Div(int value)
    {
      Interop.FrameworkCoreNative.TestClass_Div(ClassPointer, value);
      return this;
    }
  }
}
