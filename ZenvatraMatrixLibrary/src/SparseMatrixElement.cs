/*
 * Holds one stored entry of a real sparse matrix as a read-only row, column and double value,
 * ordered by row and then by column.
 */
namespace Zenvatra.MatrixLibrary
{
	internal class SparseMatrixElement
	{
		private int _row;

		private int _col;

		private double _value;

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

		public double Value
		{
			get
			{
				return this._value;
			}
		}

		public SparseMatrixElement(int row, int col, double value)
		{
			this._row = row;
			this._col = col;
			this._value = value;
		}

		/// <summary>
		/// (3,7) against (3,2) gives 1, and equal positions give 0.
		/// </summary>
		public static int CompareOrder(SparseMatrixElement A, SparseMatrixElement B)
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
