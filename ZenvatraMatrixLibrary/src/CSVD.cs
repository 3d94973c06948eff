using System;
using System.Numerics;
using System.Runtime.ExceptionServices;

namespace Zenvatra.MatrixLibrary
{
    /// <summary>
    /// Singular value decomposition A = U·S·V^H of a complex matrix. The singular values and, unless
    /// only the values were asked for, the thin U and V^H are held in native buffers that this
    /// instance owns and Dispose releases.
    /// </summary>
    public class CSVD : IDisposable
    {
        private int mRows;

        private int mCols;

        private int k;

        private unsafe double* s;

        private unsafe _NML_Complex* u;

        private unsafe _NML_Complex* vt;

        private bool _disposed;

        public CSVD(CMatrix A) : this(A, false)
        {
        }

        /// <summary>
        /// With valuesOnly set only the singular values are computed, which is all Rank needs.
        /// </summary>
        public unsafe CSVD(CMatrix A, bool valuesOnly)
        {
            mRows = A.mRows;
            mCols = A.mCols;
            k = Math.Min(mRows, mCols);
            s = NativeMath._malloc_double((ulong)k);
            byte job = valuesOnly ? (byte)'N' : (byte)'S';
            if (!valuesOnly)
            {
                u = NativeMath._malloc_Complex((ulong)(mRows * k));
                vt = NativeMath._malloc_Complex((ulong)(k * mCols));
            }
            int m = mRows, n = mCols, lda = Math.Max(1, m), ldvt = Math.Max(1, k), lwork = -1, info;
            _NML_Complex size;
            using (CMatrix copy = new CMatrix(A))
            fixed (double* rwork = new double[5 * k + 1])
            {
                NativeMath.zgesvd_(&job, &job, &m, &n, copy.nativeData, &lda, s, u, &lda, vt, &ldvt, &size, &lwork, rwork, &info, (UIntPtr)1, (UIntPtr)1);
                lwork = Math.Max(1, (int)size.re);
                fixed (_NML_Complex* work = new _NML_Complex[lwork])
                    NativeMath.zgesvd_(&job, &job, &m, &n, copy.nativeData, &lda, s, u, &lda, vt, &ldvt, work, &lwork, rwork, &info, (UIntPtr)1, (UIntPtr)1);
            }
        }

        ~CSVD()
        {
            Dispose(false);
        }

        /// <summary>
        /// Singular values below max(Rows, Cols)·eps times the largest one count as zero.
        /// </summary>
        private unsafe double DefaultTolerance()
        {
            return (k == 0) ? 0 : Math.Max(mRows, mCols) * s[0] * 2.220446049250313e-16;
        }

        public unsafe int Rank()
        {
            double tolerance = DefaultTolerance();
            int rank = 0;
            for (int i = 0; i < k; i++)
                if (s[i] > tolerance)
                    rank++;
            return rank;
        }

        public CMatrix PseudoInverse()
        {
            return PseudoInverse(DefaultTolerance());
        }

        /// <summary>
        /// V·S⁺·U^H, where S⁺ inverts the singular values above tolerance and zeroes the rest.
        /// </summary>
        public unsafe CMatrix PseudoInverse(double tolerance)
        {
            using (CMatrix w = new CMatrix(k, mRows))
            using (CMatrix v = new CMatrix(vt, k, mCols))
            {
                for (int i = 0; i < k; i++)
                    if (s[i] > tolerance)
                        for (int j = 0; j < mRows; j++)
                            w.nativeData[i + j * k] = Complex.Conjugate(u[j + i * mRows]) / s[i];
                CMatrix x = new CMatrix(mCols, mRows);
                CMatrix.Multiply(Complex.One, TransposeMode.ConjugateTransposed, v, TransposeMode.NotTransposed, w, Complex.Zero, x);
                return x;
            }
        }

        private unsafe void FreeNativeMemory()
        {
            if (!_disposed)
            {
                NativeMath._free_mem_int(s);
                s = null;
                NativeMath._free_mem_int(u);
                u = null;
                NativeMath._free_mem_int(vt);
                vt = null;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            FreeNativeMemory();
            if (disposing)
                _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
