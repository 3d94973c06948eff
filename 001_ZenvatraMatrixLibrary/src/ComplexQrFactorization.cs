using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System;

namespace Zenvatra.MatrixLibrary
{
    /// <summary>
    /// Owns two native buffers, the factored matrix and the reflector scalars, freed once through
    /// Dispose1.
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

        bool _disposed = false;
        void close()
        {
            Dispose1();
            _disposed = true;
        }
        unsafe void Dispose1()
        {
            // Guard makes a second Dispose a no-op, so the native buffers are never freed twice.
            if (!_disposed)
            {
                // Pointers are nulled right after freeing so no dangling address stays in the
                // object.
                Module1._free_mem_int(a); a = null;
                Module1._free_mem_int(tau); tau = null;
            }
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
                // Finalizer path frees memory but leaves the flag unset, since the object is
                // unreachable anyway.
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
