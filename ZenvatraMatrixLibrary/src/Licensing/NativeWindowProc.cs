/*
 * Picks one of two machine-code arrays according to NativeMethods.asa and makes it executable
 * through NativeMethods.A with PAGE_EXECUTE_READWRITE. It then calls the array with a caller
 * buffer. If NativeMethods.A returns false, an exception is thrown from the last Win32 error.
 */
namespace Zenvatra.MatrixLibrary.Licensing
{
  using System;
  using System.Runtime.InteropServices;
  using System.Security;

  // Runs a small native routine through CallWindowProcW that fills a buffer with processor information.

  [SuppressUnmanagedCodeSecurity]
  internal sealed class NativeWindowProc
  {
    const int PAGE_EXECUTE_READWRITE = 0x40;

    [DllImport("user32", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
    static extern IntPtr CallWindowProcW([In] byte[] bytes, IntPtr hWnd, int msg, [In, Out] byte[] wParam, IntPtr lParam);

    private NativeWindowProc() : base()
    {
    }

    private static void MakeExecutable(byte[] code)
    {
      int oldProtect;

      if (!NativeMethods.A(code, (IntPtr)code.Length, PAGE_EXECUTE_READWRITE, out oldProtect))
        Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
    }

    public static bool CallNative(byte[] result)
    {
      byte[] array = NativeMethods.asa ? X64Trampoline.Code : X86Trampoline.Code;
      MakeExecutable(array);

      // The code array is passed as the window procedure, the result buffer as wParam and its
      // length as lParam. Any nonzero return counts as success.
      IntPtr mem = CallWindowProcW(array, IntPtr.Zero, 0, result, (IntPtr)result.Length);
      return mem != IntPtr.Zero;
    }
  }
}
