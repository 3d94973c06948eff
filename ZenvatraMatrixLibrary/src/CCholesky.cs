/*
 * Wraps a native block of complex values together with a size and a status code, and frees that
 * block through NativeMath when it is disposed. Succeeded is true only when the status code is
 * zero. Disposing with true frees the block once and sets the disposed flag, while the other path
 * frees it but leaves the flag unset.
 */
using System;
using System.Numerics;

namespace Zenvatra.MatrixLibrary {

public class CCholesky: IDisposable
{
    private int n;
    private int inf;
    private unsafe _NML_Complex* a;

    /// <summary>
    /// Releases the native memory held by the factorization and marks it as disposed.
    /// </summary>
    private unsafe void CCholeskyDispose()
    {
        if (!_disposed)
        {
	    NativeMath._free_mem_int(a);   a = null;
        }
        _disposed = true;
    }
    private unsafe void DisposeNotManaged()
    {
        if (!_disposed)
        {
	    NativeMath._free_mem_int(a);   a = null;
        }
    }
    public int Size
    {
        get 
        {
            return n;
        }
    }
    public bool Succeeded
    {
        get 
        {
            return (inf == 0);
        }
    }

    #region Protected Members
    bool _disposed = false;
    #endregion
    #region IDisposableImplementation

    protected virtual unsafe void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (!_disposed)
            {
                NativeMath._free_mem_int(a);   a = null;
            }
            _disposed = true;
        }
        else
        {
            // Only the native block is released on this path, and the disposed flag stays false.
            DisposeNotManaged();
        }
    }

    public void Dispose()
    {
         Dispose(true);
         GC.SuppressFinalize(this);
    }
    #endregion
}
}
