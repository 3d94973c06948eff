/*
 * Copies a complex matrix into native memory and factors it with LAPACK zgeqp3. The packed R and
 * Householder vectors go in `a`, their scalars in `tau`, and the 1-based column order in `jpvt`.
 * Solve needs all three: it applies Q^H to B, back-substitutes with R, then scatters the result
 * rows back into the original column order. Dispose releases the buffers, and Solve must not run
 * after it.
 */
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System;

namespace Zenvatra.MatrixLibrary
{
    /// <summary>
    /// Owns three native buffers, matrix, reflector scalars and column pivots, all released by
    /// FreeNativeMemory.
    /// </summary>
    public class ComplexPivotedQrFactorization : IDisposable
    {
        int mRows;
        int mCols;
        int mCells;
        unsafe _NML_Complex* a;
        unsafe _NML_Complex* tau;
        unsafe int* jpvt;

        bool _disposed = false;
        void DisposeNativeMemory()
        {
            FreeNativeMemory();
            _disposed = true;
        }
        unsafe void FreeNativeMemory()
        {
            if (!_disposed)
            {
                NativeMath._free_mem_int(a); a = null;
                NativeMath._free_mem_int(tau); tau = null;
                NativeMath._free_mem_int(jpvt); jpvt = null;
            }
        }

        public int Rows
        {
            get { return mRows; }
        }

        public int Cols
        {
            get { return mCols; }
        }

        /// <summary>
        /// Factors a copy of A as Q·R·P^T with column pivoting.
        /// </summary>
        public unsafe ComplexPivotedQrFactorization(CMatrix A)
        {
            mRows = A.mRows;
            mCols = A.mCols;
            mCells = A.mCells;
            a = NativeMath._malloc_Complex((ulong)mCells);
            NativeMath.cblas_zcopy(mCells, A.nativeData, 1, a, 1);
            tau = NativeMath._malloc_Complex((ulong)Math.Min(mRows, mCols));
            // zgeqp3 writes here, for each position i, the 1-based original column moved to i.
            jpvt = NativeMath._malloc_int((ulong)mCols);
            // lwork = -1 makes the first call a workspace query that only writes the optimal size
            // into `size`.
            int m = mRows, n = mCols, lda = Math.Max(1, m), lwork = -1, info;
            _NML_Complex size;
            // zgeqp3 needs 2·n real workspace; the extra element keeps the array non-empty so
            // fixed gives a non-null pointer when mCols is 0.
            fixed (double* rwork = new double[2 * mCols + 1])
            {
                NativeMath.zgeqp3_(&m, &n, a, &lda, jpvt, tau, &size, &lwork, rwork, &info);
                // If the query reports 130.0, the second call factors with a 130-element buffer.
                lwork = Math.Max(1, (int)size.re);
                fixed (_NML_Complex* work = new _NML_Complex[lwork])
                    NativeMath.zgeqp3_(&m, &n, a, &lda, jpvt, tau, work, &lwork, rwork, &info);
            }
        }

        /// <summary>
        /// The least-squares solution of A·X = B for a system with at least as many rows as
        /// columns.
        /// </summary>
        public unsafe CMatrix Solve(CMatrix B)
        {
            if (B.mRows != mRows)
                throw new SizeMismatchException("Right hand sides matrix not sized correctly.");
            // c has mRows rows, so lda also serves as its leading dimension.
            int nrhs = B.mCols, lda = Math.Max(1, mRows);
            using (CMatrix c = new CMatrix(B))
            {
                // With 'C', ApplyQ applies the conjugate-transposed Q built from the stored
                // reflectors to c.
                NativeMath.ApplyQ('C', mRows, nrhs, mCols, a, lda, tau, c.nativeData);
                _NML_Complex one = System.Numerics.Complex.One;
                // Solves R·Z = (top mCols rows of c) in place with unit scale; this needs mRows ≥
                // mCols.
                NativeMath.cblas_ztrsm(NativeMath.ColMajor, NativeMath.Left, NativeMath.Upper, NativeMath.NoTrans, NativeMath.NonUnit,
                    mCols, nrhs, &one, a, lda, c.nativeData, lda);
                CMatrix x = new CMatrix(mCols, nrhs);
                for (int j = 0; j < nrhs; j++)
                    for (int i = 0; i < mCols; i++)
                        x.nativeData[jpvt[i] - 1 + j * mCols] = c.nativeData[i + j * mRows];
                return x;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // DisposeNativeMemory frees the buffers and sets the flag, making later Dispose calls do
            // nothing.
            if (disposing)
                DisposeNativeMemory();
            else
            {
                // This path frees the buffers but leaves the flag unset.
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
