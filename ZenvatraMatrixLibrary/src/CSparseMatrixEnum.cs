using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Web.Services;
using System.Windows.Forms;

namespace Zenvatra.MatrixLibrary
{
	internal partial class CSparseMatrixEnum : IEnumerator
	{
		private CSparseMatrix _matrix;

		private int _row;

		private int _col;

		private int _ip;

		private int _ipHi;

		private int _base;

		internal unsafe CSparseMatrixEnum(CSparseMatrix matrix)
		{
			this._matrix = matrix;
			// The end bound is the number of stored nonzero entries.
			this._ipHi = matrix.NumElements;
			this._ip = -1;
			// Reads the first row pointer to get the index base (0 or 1) of the stored indices.
			this._base = *matrix.rowPointers;
		}

		/// <summary>
		/// Steps to the next stored entry, in row-then-column order.
		/// </summary>
		public virtual unsafe bool MoveNext()
		{
			if (this._ip + 1 >= this._ipHi)
			{
				this._ip = this._ipHi;
				return false;
			}
			this._ip++;
			while (this._matrix.rowPointers[this._row + 1] - this._base <= this._ip)
			{
				this._row++;
			}
			this._col = this._matrix.columnIndices[this._ip] - this._base;
			return true;
		}

		/// <summary>
		/// The entry the enumerator stands on, or null before the first and after the last.
		/// </summary>
		public virtual unsafe object Current
		{
			get
			{
				if (this._ip < 0 || this._ip >= this._ipHi)
				{
					return null;
				}
				return new CSparseMatrixElement(this._row, this._col, this._matrix.values[this._ip]);
			}
		}

		public virtual void Reset()
		{
			this._row = 0;
			this._col = 0;
			// Setting the index to -1 puts the enumerator before the first stored element.
			this._ip = -1;
		}
	}
}
