using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System;
using System.Numerics;

namespace Zenvatra.MatrixLibrary
{
    /// <summary>
    /// Owns two native buffers, the factored matrix and the reflector scalars, freed once through
    /// FreeNativeMemory.
    /// </summary>
    public class ComplexQrFactorization : IDisposable
    {
        int mRows;
        int mCols;
        int mCells;
        unsafe _NML_Complex* a;
        unsafe _NML_Complex* tau;

        public int Cols
        {
            get { return mCols; }
        }

        public int Rows
        {
            get { return mRows; }
        }

        /// <summary>
        /// Factors the conjugate transpose of A as Q·R, so that A = R^H·Q^H.
        /// </summary>
        public unsafe ComplexQrFactorization(CMatrix A)
        {
            mRows = A.mRows;
            mCols = A.mCols;
            mCells = A.mCells;
            a = NativeMath._malloc_Complex((ulong)mCells);
            for (int j = 0; j < mCols; j++)
                for (int i = 0; i < mRows; i++)
                    a[j + i * mCols] = Complex.Conjugate(A.nativeData[i + j * mRows]);
            tau = NativeMath._malloc_Complex((ulong)Math.Min(mRows, mCols));
            int m = mCols, n = mRows, lda = Math.Max(1, m), lwork = -1, info;
            _NML_Complex size;
            NativeMath.zgeqrf_(&m, &n, a, &lda, tau, &size, &lwork, &info);
            lwork = Math.Max(1, (int)size.re);
            fixed (_NML_Complex* work = new _NML_Complex[lwork])
                NativeMath.zgeqrf_(&m, &n, a, &lda, tau, work, &lwork, &info);
        }

        /// <summary>
        /// Solves A·X = B for a system with no more rows than columns: R^H·Y = B by forward
        /// substitution, then X = Q·Y. A pivot that is zero to working precision gives a zero
        /// component, so a singular system still gets a solution.
        /// </summary>
        public unsafe CMatrix Solve(CMatrix B)
        {
            if (B.mRows != mRows)
                throw new SizeMismatchException("Right hand sides matrix not sized correctly.");
            int k = Math.Min(mRows, mCols), nrhs = B.mCols;
            double largest = 0;
            for (int i = 0; i < k; i++)
                largest = Math.Max(largest, Complex.Abs(a[i + i * mCols]));
            double tiny = largest * Math.Max(mRows, mCols) * 2.220446049250313e-16;
            CMatrix x = new CMatrix(mCols, nrhs);
            for (int r = 0; r < nrhs; r++)
            {
                _NML_Complex* y = x.nativeData + r * mCols;
                for (int i = 0; i < k; i++)
                {
                    Complex sum = B.nativeData[i + r * mRows];
                    for (int j = 0; j < i; j++)
                        sum -= Complex.Conjugate(a[j + i * mCols]) * y[j];
                    Complex pivot = Complex.Conjugate(a[i + i * mCols]);
                    y[i] = (Complex.Abs(pivot) > tiny) ? sum / pivot : Complex.Zero;
                }
            }
            NativeMath.ApplyQ('N', mCols, nrhs, k, a, Math.Max(1, mCols), tau, x.nativeData);
            return x;
        }

        bool _disposed = false;
        void DisposeNativeMemory()
        {
            FreeNativeMemory();
            _disposed = true;
        }
        unsafe void FreeNativeMemory()
        {
            // Guard makes a second Dispose a no-op, so the native buffers are never freed twice.
            if (!_disposed)
            {
                // Pointers are nulled right after freeing so no dangling address stays in the
                // object.
                NativeMath._free_mem_int(a); a = null;
                NativeMath._free_mem_int(tau); tau = null;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                FreeNativeMemory();
                _disposed = true;
            }
            else
            {
                // Finalizer path frees memory but leaves the flag unset, since the object is
                // unreachable anyway.
                FreeNativeMemory();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
