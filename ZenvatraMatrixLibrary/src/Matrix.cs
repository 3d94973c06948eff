using System;

namespace Zenvatra.MatrixLibrary
{
    /// <summary>
    /// Real matrix in column-major native storage, as Vector and CMatrix hand their results to it.
    /// </summary>
    public class Matrix : IDisposable
    {
        internal int mRows;

        internal int mCols;

        /// <summary>
        /// Native element storage owned by this matrix and freed by Dispose.
        /// </summary>
        internal unsafe double* a;

        private bool _disposed;

        /// <summary>
        /// Allocates a rows-by-cols matrix with every element zero.
        /// </summary>
        public unsafe Matrix(int rows, int cols)
        {
            if ((long)rows * cols > NmlConfiguration.MaxSize)
            {
                throw new InvalidSizeException();
            }
            this.mRows = rows;
            this.mCols = cols;
            this.a = NativeMath._malloc_double((ulong)((long)rows * cols));
        }

        /// <summary>
        /// Copies rows·cols elements from data into a buffer of the matrix's own; the caller keeps
        /// and frees its buffer.
        /// </summary>
        internal unsafe Matrix(double* data, int rows, int cols)
        {
            this.mRows = rows;
            this.mCols = cols;
            this.a = NativeMath._malloc_double((ulong)((long)rows * cols));
            NativeMath.cblas_dcopy(rows * cols, data, 1, this.a, 1);
        }

        /// <summary>
        /// Returns a complex copy with the same real parts and zero imaginary parts.
        /// </summary>
        public unsafe CMatrix ToCMatrix()
        {
            CMatrix z = new CMatrix(this.mRows, this.mCols);
            NativeMath.cblas_dcopy(this.mRows * this.mCols, this.a, 1, (double*)z.nativeData, 2);
            return z;
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                NativeMath._free_mem_int(this.a);
                this.a = null;
            }
            if (disposing)
            {
                this._disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
