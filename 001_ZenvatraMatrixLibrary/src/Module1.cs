using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Zenvatra.MatrixLibrary
{
    /// <summary>
    /// Native element of the complex classes: the real part, then the imaginary part.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct _NML_Complex
    {
        internal double re;
        internal double im;
    }

    /// <summary>
    /// The native layer: the library's memory, and BLAS and LAPACK from OpenBLAS. LAPACK is called
    /// through its Fortran interface, so every argument goes by reference and each character
    /// argument is followed by its hidden length.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe partial class Module1
    {
        private const string Blas = "libopenblas.so.0";

        // Each block starts with a header that keeps its size, so that freeing it can tell
        // NmlConfiguration how many bytes went back.
        private const int Header = 16;

        private static void* Allocate(ulong bytes)
        {
            ulong words = (bytes + 7) / 8;
            byte* block = (byte*)Marshal.AllocHGlobal(new IntPtr((long)(words * 8 + Header)));
            *(long*)block = (long)bytes;
            long* data = (long*)(block + Header);
            for (ulong i = 0; i < words; i++)
                data[i] = 0;
            NmlConfiguration.AddTotal((long)bytes);
            return block + Header;
        }

        internal static double* _malloc_double(ulong count)
        {
            return (double*)Allocate(count * sizeof(double));
        }

        internal static _NML_Complex* _malloc_Complex(ulong count)
        {
            return (_NML_Complex*)Allocate(count * (ulong)sizeof(_NML_Complex));
        }

        internal static int* _malloc_int(ulong count)
        {
            return (int*)Allocate(count * sizeof(int));
        }

        internal static void _free_mem_int(void* data)
        {
            if (data == null)
                return;
            byte* block = (byte*)data - Header;
            NmlConfiguration.SubtractTotal(*(long*)block);
            Marshal.FreeHGlobal(new IntPtr(block));
        }

        internal const int ColMajor = 102, NoTrans = 111, Trans = 112, ConjTrans = 113;

        [DllImport(Blas)] internal static extern void cblas_dcopy(int n, double* x, int incx, double* y, int incy);
        [DllImport(Blas)] internal static extern void cblas_zcopy(int n, _NML_Complex* x, int incx, _NML_Complex* y, int incy);
        [DllImport(Blas)] internal static extern void cblas_daxpy(int n, double alpha, double* x, int incx, double* y, int incy);
        [DllImport(Blas)] internal static extern double cblas_ddot(int n, double* x, int incx, double* y, int incy);
        [DllImport(Blas)] internal static extern double cblas_dnrm2(int n, double* x, int incx);
        [DllImport(Blas)] internal static extern double cblas_dasum(int n, double* x, int incx);
        [DllImport(Blas)] internal static extern double cblas_dznrm2(int n, _NML_Complex* x, int incx);
        [DllImport(Blas)] internal static extern double cblas_dzasum(int n, _NML_Complex* x, int incx);
    }
}
