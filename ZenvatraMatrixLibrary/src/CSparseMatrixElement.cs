/*
 * Holds one stored entry of a complex sparse matrix as a read-only row, column and Complex value,
 * and orders entries by row first, then by column.
 */
using System.Numerics;

namespace Zenvatra.MatrixLibrary
{
	internal class CSparseMatrixElement
	{
		private int _row;

		private int _col;

		private Complex _value;

		public int Row
		{
			get
			{
				return this._row;
			}
		}

		public int Col
		{
			get
			{
				return this._col;
			}
		}

		public Complex Value
		{
			get
			{
				return this._value;
			}
		}

		public CSparseMatrixElement(int row, int col, Complex value)
		{
			this._row = row;
			this._col = col;
			this._value = value;
		}

		/// <summary>
		/// Returns -1, 0 or 1 for row-major order: (1,5) against (2,0) gives -1, and equal
		/// positions give 0.
		/// </summary>
		public static int CompareOrder(CSparseMatrixElement A, CSparseMatrixElement B)
		{
			int order;
			if (A._row == B._row)
			{
				if (A._col == B._col)
				{
					return 0;
				}
				order = 1;
				if (A._col <= B._col)
				{
					order = -order;
				}
				return order;
			}
			order = 1;
			if (A._row <= B._row)
			{
				order = -order;
			}
			return order;
		}
	}
}
