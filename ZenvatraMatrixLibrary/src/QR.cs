/*
 * Owns three native buffers, a, tau and jpvt, along with row, column and cell counts, and releases
 * them through NativeMath on disposal, nulling each pointer after freeing it.
 */
using System;
using System.Runtime.ExceptionServices;

namespace Zenvatra.MatrixLibrary
{
	public class QR : IDisposable
	{
		private int mRows;

		private int mCols;

		private int mCells;

		private unsafe double* a;

		private unsafe double* tau;

		private unsafe int* jpvt;

		private bool _disposed;

		private void DisposeNativeMemory()
		{
			this.FreeNativeMemory();
			this._disposed = true;
		}

		private unsafe void FreeNativeMemory()
		{
			// Freeing each buffer only once depends on this guard together with the flag that
			// DisposeNativeMemory sets.
			if (!this._disposed)
			{
				NativeMath._free_mem_int(this.a);
				this.a = null;
				NativeMath._free_mem_int(this.tau);
				this.tau = null;
				NativeMath._free_mem_int(this.jpvt);
				this.jpvt = null;
			}
		}

		public int Rows
		{
			get
			{
				return this.mRows;
			}
		}

		public int Cols
		{
			get
			{
				return this.mCols;
			}
		}

		/// <summary>
		/// The disposing path goes through DisposeNativeMemory, which frees and then sets
		/// _disposed, so a later Dispose frees nothing; the other path frees without setting the
		/// flag.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.DisposeNativeMemory();
			}
			else
			{
				this.FreeNativeMemory();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
