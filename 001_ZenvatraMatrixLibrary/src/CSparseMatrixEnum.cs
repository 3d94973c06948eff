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
			this._base = *matrix.ia;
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
