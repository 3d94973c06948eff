namespace Zenvatra.MatrixLibrary
{
	/// <summary>
	/// Immutable row, column and value triple used to collect entries before sorting.
	/// </summary>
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
		/// Orders entries by row and then by column, returning -1, 0 or 1. For example (1,5) comes
		/// before (2,0), and (2,3) comes before (2,4).
		/// </summary>
		public static int CompareOrder(SparseMatrixElement A, SparseMatrixElement B)
		{
			int row = A._row;
			int num = B._row;
			int col = B._col;
			int num1 = A._col;
			int num2;
			// Entries with the same row and column compare as equal, so a sort leaves duplicates
			// next to each other in no fixed order.
			if (row == num)
			{
				if (num1 == col)
				{
					return 0;
				}
				num2 = 1;
				if (num1 <= col)
				{
					num2 = -num2;
				}
				return num2;
			}
			num2 = 1;
			if (row <= num)
			{
				num2 = -num2;
			}
			return num2;
		}
	}
}
