/*
 * Holds the results of an eigen-decomposition in native buffers: n double eigenvalues and n×n
 * complex eigenvectors, which are wrapped into a Vector and a CMatrix on request, plus a status
 * inf that reads as success when zero. Dispose or the finalizer frees the buffers.
 */
using System;
using System.Runtime.ExceptionServices;
namespace Zenvatra.MatrixLibrary
{
	public class CSymEigen : IDisposable
	{
		private int n;

		private unsafe _NML_Complex* eigenvectorData;

		private unsafe double* eigenvalueData;

		private int inf;

		private bool _disposed;

		~CSymEigen()
		{
			Dispose(false);
		}

		private unsafe void FreeNativeMemory()
		{
			if (!_disposed)
			{
				NativeMath._free_mem_int(eigenvectorData);
				eigenvectorData = null;
				NativeMath._free_mem_int(eigenvalueData);
				eigenvalueData = null;
			}
		}

		public unsafe Vector Eigenvalues
		{
			get
			{
				return new Vector(eigenvalueData, n, 1);
			}
		}

		public unsafe CMatrix Eigenvectors
		{
			get
			{
				// No eigenvector buffer yields null rather than a matrix.
				if (eigenvectorData == null)
				{
					return null;
				}
				return new CMatrix(eigenvectorData, n, n);
			}
		}

		public bool Succeeded
		{
			get
			{
				return inf == 0;
			}
		}

		public int Size
		{
			get
			{
				return n;
			}
		}

		[HandleProcessCorruptedStateExceptions()]
		protected virtual void Dispose(bool disposing)
		{
			// Only the disposing path sets _disposed, so later Dispose calls don't free again.
			if (disposing)
			{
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
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
