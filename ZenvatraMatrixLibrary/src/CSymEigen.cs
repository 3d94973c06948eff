using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
namespace Zenvatra.MatrixLibrary
{
	/// <summary>
	/// The n·n eigenvectors and n eigenvalues are held in native buffers that this instance owns
	/// and Dispose releases.
	/// </summary>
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
				_NML_Complex* data = eigenvectorData;
				// Returns null once the eigenvector buffer is null, for example after Dispose.
				if (data == null)
				{
					return null;
				}
				int size = n;
				return new CMatrix(data, size, size);
			}
		}

		public bool Succeeded
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Only inf == 0 counts as success; any other value is a failure.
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
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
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
