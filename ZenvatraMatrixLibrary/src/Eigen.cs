/*
 * Owns six native double buffers together with a size n and a status inf, reporting success when
 * inf is zero. Dispose or the finalizer frees every buffer and sets each pointer to null.
 */
using System;
using System.Runtime.ExceptionServices;
namespace Zenvatra.MatrixLibrary
{
	public class Eigen : IDisposable
	{
		private int n;

		private unsafe double* matrixData;

		private unsafe double* wr;

		private unsafe double* wi;

		private unsafe double* vl;

		private unsafe double* vr;

		private unsafe double* scale;

		private int inf;

		private bool _disposed;

		~Eigen()
		{
			Dispose(false);
		}

		private unsafe void FreeNativeMemory()
		{
			if (!_disposed)
			{
				NativeMath._free_mem_int(matrixData);
				matrixData = null;
				NativeMath._free_mem_int(wr);
				wr = null;
				NativeMath._free_mem_int(wi);
				wi = null;
				NativeMath._free_mem_int(vl);
				vl = null;
				NativeMath._free_mem_int(vr);
				vr = null;
				NativeMath._free_mem_int(scale);
				scale = null;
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
			// Only the disposing path sets _disposed, so a repeated Dispose skips the freeing.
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
