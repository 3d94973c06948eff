/*
 * Keeps cursor state over the stored entries of a SparseMatrix: the entry count from NumElements
 * and _base from the first value of ia.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Web.Services;

namespace Zenvatra.MatrixLibrary
{
	internal partial class SparseMatrixEnum : IEnumerator
	{
		private SparseMatrix _matrix;

		private int _row;

		private int _col;

		private int _ip;

		private int _ipHi;

		private int _base;

		internal unsafe SparseMatrixEnum(SparseMatrix matrix)
		{
			this._matrix = matrix;
			this._ipHi = matrix.NumElements;
			this._ip = -1;
			this._base = *matrix.ia;
		}

		/// <summary>
		/// Leaves _ipHi and _base at their constructor values.
		/// </summary>
		public virtual void Reset()
		{
			this._row = 0;
			this._col = 0;
			this._ip = -1;
		}
	}
}
