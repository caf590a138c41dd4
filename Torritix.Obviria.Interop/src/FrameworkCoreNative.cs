using System;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.Interop;

/// <summary>
/// Exports of the native FrameworkCoreNative.dll test class that FrameworkCore's NativeClass wraps.
/// </summary>
public static class FrameworkCoreNative {
    [StructLayout(LayoutKind.Sequential)]
    public struct _TestClass {
        public int State;
    }

    [DllImport("FrameworkCoreNative.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void TestClass_TestClass(IntPtr self, int state);

    [DllImport("FrameworkCoreNative.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void TestClass__TestClass(IntPtr self);

    [DllImport("FrameworkCoreNative.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int TestClass_State(IntPtr self);

    [DllImport("FrameworkCoreNative.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void TestClass_Add(IntPtr self, int value);

    [DllImport("FrameworkCoreNative.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void TestClass_Sub(IntPtr self, int value);

    [DllImport("FrameworkCoreNative.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void TestClass_Mul(IntPtr self, int value);

    [DllImport("FrameworkCoreNative.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void TestClass_Div(IntPtr self, int value);
}
