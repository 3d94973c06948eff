using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System;

namespace Zenvatra.MatrixLibrary
{
    /// <summary>
    /// Owns three native buffers, matrix, reflector scalars and column pivots, all released by
    /// Dispose1.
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
        void close()
        {
            Dispose1();
            _disposed = true;
        }
        unsafe void Dispose1()
        {
            // Guard keeps each native buffer from being freed more than once.
            if (!_disposed)
            {
                Module1._free_mem_int(a); a = null;
                Module1._free_mem_int(tau); tau = null;
                Module1._free_mem_int(jpvt); jpvt = null;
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

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool b)
        {
            // close frees the buffers and sets the flag, making later Dispose calls do nothing.
            if (b)
                close();
            else
            {
                // Finalizer path frees only; the flag is irrelevant once the object is being
                // collected.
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
