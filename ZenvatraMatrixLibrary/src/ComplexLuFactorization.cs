/*
 * Copies a complex matrix into native memory and factors it in place with LAPACK zgetrf as P·L·U
 * in the constructor. Solve, Inverse and Determinant all read the same two buffers, `a` and
 * `ipiv`, so they must run before Dispose releases them. Solve and Inverse first pass
 * CheckSolvable, which rejects non-square or singular factors, while Determinant rejects only
 * non-square ones.
 */
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System;
using System.Numerics;

namespace Zenvatra.MatrixLibrary
{
    /// <summary>
    /// Holds the factored matrix and pivot indices in native memory; both are released together by
    /// FreeNativeMemory.
    /// </summary>
    public class ComplexLuFactorization : IDisposable
    {
        /// <summary>
        /// Column-major mRows×mCols buffer: U on and above the diagonal, unit-lower L below it, as
        /// zgetrf leaves them.
        /// </summary>
        unsafe _NML_Complex* a;
        /// <summary>
        /// np 1-based row indices: row i was swapped with row ipiv[i].
        /// </summary>
        unsafe int* ipiv;
        int mRows;
        int mCols;
        int mCells;
        /// <summary>
        /// Number of pivots, min(rows, cols); a 3×5 matrix gives 3.
        /// </summary>
        int np;
        /// <summary>
        /// Status from zgetrf; a positive k means U(k,k) is exactly zero.
        /// </summary>
        int inf;

        bool _disposed = false;
        void DisposeNativeMemory()
        {
            FreeNativeMemory();
            _disposed = true;
        }
        unsafe void FreeNativeMemory()
        {
            // The flag stops a second free of the same pointers.
            if (!_disposed)
            {
                NativeMath._free_mem_int(a); a = null;
                NativeMath._free_mem_int(ipiv); ipiv = null;
            }
        }

        public int Cols
        {
            get { return mCols; }
        }

        public bool IsSingular
        {
            get { return inf != 0; }
        }

        public int Rows
        {
            get { return mRows; }
        }

        /// <summary>
        /// Factors a copy of A as P·L·U; a zero pivot leaves a positive status, which IsSingular
        /// reports.
        /// </summary>
        public unsafe ComplexLuFactorization(CMatrix A)
        {
            mRows = A.mRows;
            mCols = A.mCols;
            mCells = A.mCells;
            np = Math.Min(mRows, mCols);
            a = NativeMath._malloc_Complex((ulong)mCells);
            // zgetrf overwrites its input, so the caller's matrix is factored through a copy.
            NativeMath.cblas_zcopy(mCells, A.nativeData, 1, a, 1);
            ipiv = NativeMath._malloc_int((ulong)np);
            // LAPACK requires a leading dimension of at least 1, even for zero rows.
            int m = mRows, n = mCols, lda = Math.Max(1, mRows), info;
            NativeMath.zgetrf_(&m, &n, a, &lda, ipiv, &info);
            inf = info;
        }

        private void CheckSolvable()
        {
            if (mRows != mCols)
                throw new NotSquareMatrixException();
            if (IsSingular)
                throw new SingularMatrixException();
        }

        /// <summary>
        /// Solves A·X = B for every column of B.
        /// </summary>
        public unsafe CMatrix Solve(CMatrix B)
        {
            CheckSolvable();
            if (B.mRows != mRows)
                throw new SizeMismatchException("Right hand sides matrix not sized correctly.");
            CMatrix x = new CMatrix(B);
            byte trans = (byte)'N';
            int n = mRows, nrhs = B.mCols, lda = Math.Max(1, n), info;
            // x starts as B and is overwritten with the solution; B has n rows, so lda also serves
            // as its leading dimension, and the trailing 1 is the length of the one-character
            // trans argument.
            NativeMath.zgetrs_(&trans, &n, &nrhs, a, &lda, ipiv, x.nativeData, &lda, &info, (UIntPtr)1);
            return x;
        }

        public unsafe CMatrix Inverse()
        {
            CheckSolvable();
            // x starts from the packed factors, and zgetri overwrites it with the inverse using
            // ipiv.
            CMatrix x = new CMatrix(a, mRows, mCols);
            // The workspace is sized at 64·n rather than queried; n = 10 gives 640 elements, and n
            // = 0 still gives 1.
            int n = mRows, lda = Math.Max(1, n), lwork = Math.Max(1, 64 * n), info;
            fixed (_NML_Complex* work = new _NML_Complex[lwork])
                NativeMath.zgetri_(&n, x.nativeData, &lda, ipiv, work, &lwork, &info);
            return x;
        }

        /// <summary>
        /// The product of U's diagonal, negated once for every row interchange; 0 when singular.
        /// </summary>
        public unsafe Complex Determinant()
        {
            if (mRows != mCols)
                throw new NotSquareMatrixException();
            Complex det = Complex.One;
            for (int i = 0; i < np; i++)
            {
                // Diagonal element (i,i) in column-major layout.
                det *= a[i + i * mRows];
                // ipiv is 1-based, so ipiv[i] == i+1 means no swap. For [[0,1],[2,3]], rows swap
                // (ipiv = {2,2}) and U = [[2,3],[0,1]], so the product 2 is negated once to give
                // -2.
                if (ipiv[i] != i + 1)
                    det = -det;
            }
            return det;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the disposing path sets the flag.
                FreeNativeMemory();
                _disposed = true;
            }
            else
            {
                FreeNativeMemory();
            }
        }

        public void Dispose()
        {
            // The factors are gone after this, so Solve, Inverse and Determinant must not be
            // called.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
