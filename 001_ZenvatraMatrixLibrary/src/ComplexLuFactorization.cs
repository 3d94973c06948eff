using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System;

namespace Zenvatra.MatrixLibrary
{
    /// <summary>
    /// Holds the factored matrix and pivot indices in native memory; both are released together by
    /// Dispose1.
    /// </summary>
    public class ComplexLuFactorization : IDisposable
    {
        unsafe _NML_Complex* a;
        unsafe int* ipiv;
        int mRows;
        int mCols;
        int mCells;
        int np;
        int inf;

        bool _disposed = false;
        void close()
        {
            Dispose1();
            _disposed = true;
        }
        unsafe void Dispose1()
        {
            // Skipped once disposed, so repeated Dispose calls never free the same pointer twice.
            if (!_disposed)
            {
                Module1._free_mem_int(a); a = null;
                Module1._free_mem_int(ipiv); ipiv = null;
            }
        }

        public int Cols
        {
            get { return mCols; }
        }

        /// <summary>
        /// A nonzero status from the factorization marks the matrix singular; zero means every
        /// pivot was usable.
        /// </summary>
        public bool IsSingular
        {
            get { return inf != 0; }
        }

        public int Rows
        {
            get { return mRows; }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool b)
        {
            if (b)
            {
                Dispose1();
                _disposed = true;
            }
            else
            {
                // Finalizer frees native memory without setting the flag; no later call can reach
                // this object.
                Dispose1();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
