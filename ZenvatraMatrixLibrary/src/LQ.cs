/*
 * Owns two native double buffers, a and tau, along with row, column and cell counts, and releases
 * them through NativeMath on disposal. FreeNativeMemory frees both and nulls the pointers, and
 * does nothing once _disposed is set.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Zenvatra.MatrixLibrary
{
	public class LQ : IDisposable
	{
		private int mRows;

		private int mCols;

		private int mCells;

		private unsafe double* a;

		private unsafe double* tau;

		private bool _disposed;

		private void DisposeNativeMemory()
		{
			this.FreeNativeMemory();
			this._disposed = true;
		}

		private unsafe void FreeNativeMemory()
		{
			if (!this._disposed)
			{
				NativeMath._free_mem_int(this.a);
				this.a = null;
				NativeMath._free_mem_int(this.tau);
				this.tau = null;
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
		/// Only the disposing path sets _disposed, which makes any later call skip freeing.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.FreeNativeMemory();
				this._disposed = true;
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
