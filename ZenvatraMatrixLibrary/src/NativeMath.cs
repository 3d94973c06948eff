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
        /// <summary>
        /// The two doubles make the 16-byte element that the BLAS and LAPACK complex routines read.
        /// </summary>
        internal double re;
        internal double im;

        public static implicit operator System.Numerics.Complex(_NML_Complex value)
        {
            return new System.Numerics.Complex(value.re, value.im);
        }

        public static implicit operator _NML_Complex(System.Numerics.Complex value)
        {
            return new _NML_Complex { re = value.Real, im = value.Imaginary };
        }
    }

    /// <summary>
    /// The native layer: the library's memory, and BLAS and LAPACK from OpenBLAS. LAPACK is called
    /// through its Fortran interface, so every argument goes by reference and each character
    /// argument is followed by its hidden length.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe partial class NativeMath
    {
        private const string Blas = "libopenblas.so.0";

        // Each block starts with a header that keeps its size, so that freeing it can tell
        // NmlConfiguration how many bytes went back.
        private const int Header = 16;

        /// <summary>
        /// The size is rounded up to whole 8-byte words and zeroed, but only the requested bytes
        /// are counted and stored. A request for 20 bytes allocates 24 + 16 = 40 and adds 20 to the
        /// total.
        /// </summary>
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

        /// <summary>
        /// Frees a block from any of the _malloc functions, whatever its element type, and ignores
        /// null. It must get only pointers those functions returned, each once, since the size is
        /// read from the header before them.
        /// </summary>
        internal static void _free_mem_int(void* data)
        {
            if (data == null)
                return;
            byte* block = (byte*)data - Header;
            NmlConfiguration.SubtractTotal(*(long*)block);
            Marshal.FreeHGlobal(new IntPtr(block));
        }

        /// <summary>
        /// The CBLAS enumeration values; the library reads them as plain ints.
        /// </summary>
        internal const int ColMajor = 102, NoTrans = 111, Left = 141, Upper = 121, NonUnit = 131;

        [DllImport(Blas)] internal static extern void cblas_dcopy(int n, double* x, int incx, double* y, int incy);
        [DllImport(Blas)] internal static extern void cblas_zcopy(int n, _NML_Complex* x, int incx, _NML_Complex* y, int incy);
        [DllImport(Blas)] internal static extern void cblas_daxpy(int n, double alpha, double* x, int incx, double* y, int incy);
        [DllImport(Blas)] internal static extern double cblas_ddot(int n, double* x, int incx, double* y, int incy);
        [DllImport(Blas)] internal static extern void cblas_zgemm(int order, int transA, int transB, int m, int n, int k, _NML_Complex* alpha, _NML_Complex* a, int lda, _NML_Complex* b, int ldb, _NML_Complex* beta, _NML_Complex* c, int ldc);
        [DllImport(Blas)] internal static extern void cblas_zgemv(int order, int trans, int m, int n, _NML_Complex* alpha, _NML_Complex* a, int lda, _NML_Complex* x, int incx, _NML_Complex* beta, _NML_Complex* y, int incy);
        [DllImport(Blas)] internal static extern void cblas_ztrsm(int order, int side, int uplo, int transA, int diag, int m, int n, _NML_Complex* alpha, _NML_Complex* a, int lda, _NML_Complex* b, int ldb);
        /// <summary>
        /// LAPACK's Fortran symbols carry a trailing underscore and take every argument by pointer.
        /// </summary>
        [DllImport(Blas)] internal static extern void zgetrf_(int* m, int* n, _NML_Complex* a, int* lda, int* ipiv, int* info);
        [DllImport(Blas)] internal static extern void zgetrs_(byte* trans, int* n, int* nrhs, _NML_Complex* a, int* lda, int* ipiv, _NML_Complex* b, int* ldb, int* info, UIntPtr transLength);
        [DllImport(Blas)] internal static extern void zgetri_(int* n, _NML_Complex* a, int* lda, int* ipiv, _NML_Complex* work, int* lwork, int* info);
        [DllImport(Blas)] internal static extern void zgeqrf_(int* m, int* n, _NML_Complex* a, int* lda, _NML_Complex* tau, _NML_Complex* work, int* lwork, int* info);
        [DllImport(Blas)] internal static extern void zgeqp3_(int* m, int* n, _NML_Complex* a, int* lda, int* jpvt, _NML_Complex* tau, _NML_Complex* work, int* lwork, double* rwork, int* info);
        [DllImport(Blas)] internal static extern void zunmqr_(byte* side, byte* trans, int* m, int* n, int* k, _NML_Complex* a, int* lda, _NML_Complex* tau, _NML_Complex* c, int* ldc, _NML_Complex* work, int* lwork, int* info, UIntPtr sideLength, UIntPtr transLength);
        [DllImport(Blas)] internal static extern void zgesvd_(byte* jobu, byte* jobvt, int* m, int* n, _NML_Complex* a, int* lda, double* s, _NML_Complex* u, int* ldu, _NML_Complex* vt, int* ldvt, _NML_Complex* work, int* lwork, double* rwork, int* info, UIntPtr jobuLength, UIntPtr jobvtLength);

        /// <summary>
        /// Applies Q or Q^H of a QR factorization (a, tau, k reflectors) from the left to the
        /// rows-by-cols matrix c, with LAPACK's workspace query first.
        /// </summary>
        internal static void ApplyQ(char trans, int rows, int cols, int k, _NML_Complex* a, int lda, _NML_Complex* tau, _NML_Complex* c)
        {
            // Side 'L' applies Q from the left. For the complex routine, trans must be 'N' or 'C'.
            byte side = (byte)'L', t = (byte)trans;
            // lwork = -1 makes the first call a workspace query: it only writes the optimal size
            // into size.re. ldc is at least 1, as LAPACK requires even for zero rows.
            int ldc = Math.Max(1, rows), lwork = -1, info;
            _NML_Complex size;
            zunmqr_(&side, &t, &rows, &cols, &k, a, &lda, tau, c, &ldc, &size, &lwork, &info, (UIntPtr)1, (UIntPtr)1);
            lwork = Math.Max(1, (int)size.re);
            // fixed pins the managed workspace while the native call uses it.
            fixed (_NML_Complex* work = new _NML_Complex[lwork])
                zunmqr_(&side, &t, &rows, &cols, &k, a, &lda, tau, c, &ldc, work, &lwork, &info, (UIntPtr)1, (UIntPtr)1);
        }
        [DllImport(Blas)] internal static extern double cblas_dnrm2(int n, double* x, int incx);
        [DllImport(Blas)] internal static extern double cblas_dasum(int n, double* x, int incx);
        [DllImport(Blas)] internal static extern double cblas_dznrm2(int n, _NML_Complex* x, int incx);
        [DllImport(Blas)] internal static extern double cblas_dzasum(int n, _NML_Complex* x, int incx);
    }
}
