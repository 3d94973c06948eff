/*
 * Owns a native double buffer a and a native int buffer ipiv, along with size counts and an inf
 * status, and frees both buffers through NativeMath on disposal; the _disposed flag stops a second
 * free.
 */
using System;
using System.Runtime.ExceptionServices;

namespace Zenvatra.MatrixLibrary
{
	public class LU : IDisposable
	{
		private unsafe double* a;

		private unsafe int* ipiv;

		private int mRows;

		private int mCols;

		private int mCells;

		private int np;

		private int inf;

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
				NativeMath._free_mem_int(this.ipiv);
				this.ipiv = null;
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
		/// Any nonzero inf, positive or negative, counts as singular.
		/// </summary>
		public bool IsSingular
		{
			get
			{
				return this.inf != 0;
			}
		}

		/// <summary>
		/// Only the disposing path sets _disposed after freeing.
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
