/*
 * Keeps a complex sparse matrix in compressed-row form in native buffers: rowPointers brackets
 * each row's run of columnIndices and values, and new entries go in through the indexer, which
 * grows the buffers by GrowFactor when full. Arithmetic goes through Entries, which lists the
 * stored entries of op(A), plus the unstored mirror of a Hermitian matrix when asked. Those
 * entries are then either written back through the indexer into a new sparse matrix or accumulated
 * into dense column-major results. Serialization copies the three buffers into managed arrays and
 * back through Init. Dispose or the finalizer frees the buffers and leaves their pointers null.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Globalization;
using System.Collections.Generic;
using System.Numerics;
namespace Zenvatra.MatrixLibrary
{
	[Serializable()]
	public partial class CSparseMatrix : ICloneable, IDisposable, ISerializable
	{
		[NonSerialized()]
		internal int mRows;

		[NonSerialized()]
		internal int mCols;

		/// <summary>
		/// Capacity of values and columnIndices, counted in entries; Init, Grow and their callers
		/// keep it at 1 or more.
		/// </summary>
		[NonSerialized()]
		internal int mCells;

		[NonSerialized()]
		internal unsafe _NML_Complex* values;

		/// <summary>
		/// Holds mRows + 1 offsets: row r's entries sit at positions rowPointers[r] up to, but not
		/// including, rowPointers[r + 1].
		/// </summary>
		[NonSerialized()]
		internal unsafe int* rowPointers;

		[NonSerialized()]
		internal unsafe int* columnIndices;

		[NonSerialized()]
		internal bool _disposed;

		/// <summary>
		/// Assigned through the GrowFactor setter by Init, so it lies between 1 and 4.
		/// </summary>
		[NonSerialized()]
		internal float _growFactor;

		/// <summary>
		/// When set, only cells with row ≤ col are stored; the indexer reads and writes a lower
		/// cell as the conjugate of its upper mirror.
		/// </summary>
		[NonSerialized()]
		internal bool _hermitian;

		object ICloneable.Clone()
		{
			return new CSparseMatrix(this);
		}

		public CSparseMatrix(int size, bool hermitian, int capacity, float growFactor)
		{
			Init(size, size, capacity, growFactor, hermitian);
		}

		/// <summary>
		/// Starts with room for 100 entries and a growth factor of 1.2.
		/// </summary>
		public CSparseMatrix(int size, bool hermitian): this(size, hermitian, 100, 1.2f)
		{
		}

		public CSparseMatrix(int rows, int cols, int capacity, float growFactor)
		{
			Init(rows, cols, capacity, growFactor, false);
		}

		public CSparseMatrix(int rows, int cols, int capacity): this(rows, cols, capacity, 1.2f)
		{
		}

		public CSparseMatrix(int rows, int cols): this(rows, cols, 100, 1.2f)
		{
		}

		/// <summary>
		/// A 1×1 matrix with room for one entry.
		/// </summary>
		public CSparseMatrix(): this(1, 1, 1, 1.2f)
		{
		}

		protected CSparseMatrix(SerializationInfo info, StreamingContext context)
		{
			InitSer(info);
		}

		/// <summary>
		/// Runs only if Dispose was never called, because Dispose suppresses finalization.
		/// </summary>
		~CSparseMatrix()
		{
			Dispose(false);
		}

		/// <summary>
		/// Returns false here; being virtual, a derived type may answer otherwise.
		/// </summary>
		internal virtual bool IsSymmetricInt
		{
			get
			{
				return false;
			}
		}

		private unsafe void FreeNativeMemory()
		{
			if (!_disposed)
			{
				NativeMath._free_mem_int(rowPointers);
				rowPointers = null;
				NativeMath._free_mem_int(columnIndices);
				columnIndices = null;
				NativeMath._free_mem_int(values);
				values = null;
			}
		}

		public virtual int Rows
		{
			get
			{
				return mRows;
			}
		}

		public virtual int Cols
		{
			get
			{
				return mCols;
			}
		}

		public float GrowFactor
		{
			get
			{
				return _growFactor;
			}
			set
			{
				// Clamps to the range 1 to 4; for example 0.5 becomes 1 and 5 becomes 4.
				_growFactor = Math.Max(Math.Min(4f, value), 1f);
			}
		}

		/// <summary>
		/// Counts the entries the buffers can hold, not the entries stored; NumElements gives
		/// those.
		/// </summary>
		public int Capacity
		{
			get
			{
				return mCells;
			}
		}

		public bool Hermitian
		{
			get
			{
				return _hermitian;
			}
			// Only changes how the indexer and the arithmetic read the stored cells; no entries
			// are moved.
			set
			{
				_hermitian = value;
			}
		}

		public static CSparseMatrix operator +(CSparseMatrix A)
		{
			// Returns a new copy, not the same instance.
			return new CSparseMatrix(A);
		}

		public static CSparseMatrix operator +(CSparseMatrix A, CSparseMatrix B)
		{
			return CSparseMatrix.Add(A, Complex.One, TransposeMode.NotTransposed, B);
		}

		public static CSparseMatrix operator -(CSparseMatrix A)
		{
			return CSparseMatrix.Multiply(A, -Complex.One);
		}

		public static CSparseMatrix operator -(CSparseMatrix A, CSparseMatrix B)
		{
			return CSparseMatrix.Add(A, -Complex.One, TransposeMode.NotTransposed, B);
		}

		public static CSparseMatrix operator *(CSparseMatrix A, CSparseMatrix B)
		{
			return CSparseMatrix.Multiply(TransposeMode.NotTransposed, A, B);
		}

		public static CMatrix operator *(CSparseMatrix A, CMatrix B)
		{
			CMatrix result = new CMatrix(A.mRows, B.mCols);
			// With beta zero, Multiply clears the new result first, so its starting contents don't
			// matter.
			CSparseMatrix.Multiply(Complex.One, TransposeMode.NotTransposed, A, B, Complex.Zero, result);
			return result;
		}

		public static CVector operator *(CVector x, CSparseMatrix A)
		{
			CVector result = new CVector(A.mCols);
			// Computes Aᵀ·x with a plain transpose, with no conjugation, which equals the row
			// vector x times A.
			CSparseMatrix.Multiply(Complex.One, TransposeMode.Transposed, A, x, Complex.Zero, result);
			return result;
		}

		public static CVector operator *(CSparseMatrix A, CVector x)
		{
			CVector result = new CVector(A.mRows);
			CSparseMatrix.Multiply(Complex.One, TransposeMode.NotTransposed, A, x, Complex.Zero, result);
			return result;
		}

		public static CSparseMatrix operator *(Complex scalar, CSparseMatrix A)
		{
			return CSparseMatrix.Multiply(A, scalar);
		}

		public static CSparseMatrix operator *(CSparseMatrix A, Complex scalar)
		{
			return CSparseMatrix.Multiply(A, scalar);
		}

		public static bool operator ==(CSparseMatrix A, CSparseMatrix B)
		{
			// Compares cell by cell with a tolerance of 1e-9.
			return A.IsEqual(B, 1e-09);
		}

		public static bool operator !=(CSparseMatrix A, CSparseMatrix B)
		{
			return !A.IsEqual(B, 1e-09);
		}

		public static CSparseMatrix Add(CSparseMatrix A, CSparseMatrix B)
		{
			return CSparseMatrix.Add(A, Complex.One, TransposeMode.NotTransposed, B);
		}

		public static CSparseMatrix Subtract(CSparseMatrix A, CSparseMatrix B)
		{
			return CSparseMatrix.Add(A, -Complex.One, TransposeMode.NotTransposed, B);
		}

		public static CVector Multiply(CSparseMatrix A, CVector x)
		{
			CVector result = new CVector(A.mRows);
			CSparseMatrix.Multiply(Complex.One, TransposeMode.NotTransposed, A, x, Complex.Zero, result);
			return result;
		}

		public static CVector Multiply(CVector x, CSparseMatrix A)
		{
			CVector result = new CVector(A.mCols);
			CSparseMatrix.Multiply(Complex.One, TransposeMode.Transposed, A, x, Complex.Zero, result);
			return result;
		}

		public static CMatrix Multiply(CSparseMatrix A, CMatrix B)
		{
			CMatrix result = new CMatrix(A.mRows, B.mCols);
			CSparseMatrix.Multiply(Complex.One, TransposeMode.NotTransposed, A, B, Complex.Zero, result);
			return result;
		}

		public static CSparseMatrix Multiply(CSparseMatrix A, CSparseMatrix B)
		{
			return CSparseMatrix.Multiply(TransposeMode.NotTransposed, A, B);
		}

		public static CSparseMatrix Negate(CSparseMatrix A)
		{
			return CSparseMatrix.Multiply(A, -Complex.One);
		}

		public bool IsEqual(CSparseMatrix matrix)
		{
			return this.IsEqual(matrix, 1e-09);
		}

		/// <summary>
		/// Walks the stored entries of both matrices side by side, like a merge. A position stored
		/// in only one matrix must have magnitude at most tol, and a position stored in both must
		/// differ by at most tol. For example, an explicit 0 at (1,2) in one matrix and no entry
		/// there in the other still counts as equal.
		/// </summary>
		public bool IsEqual(CSparseMatrix matrix, double tolerance)
		{
			// A negative tolerance is treated as its magnitude.
			double tol = Math.Abs(tolerance);
			CSparseMatrixEnum thisEnum = new CSparseMatrixEnum(this);
			CSparseMatrixEnum otherEnum = new CSparseMatrixEnum(matrix);
			bool hasThis = thisEnum.MoveNext();
			bool hasOther = otherEnum.MoveNext();
			CSparseMatrixElement thisElement = (CSparseMatrixElement)(thisEnum.Current);
			CSparseMatrixElement otherElement = (CSparseMatrixElement)(otherEnum.Current);
			while (hasThis && hasOther)
			{
				// -1 means this matrix's element comes first in storage order, 1 means the other
				// matrix's does, and 0 means they share a position.
				int order = CSparseMatrixElement.CompareOrder(thisElement, otherElement);
				if (order == -1)
				{
					if (Complex.Abs(thisElement.Value) > tol)
					{
						return false;
					}
					hasThis = thisEnum.MoveNext();
					if (hasThis)
					{
						thisElement = (CSparseMatrixElement)(thisEnum.Current);
					}
				}
				else if (order == 0)
				{
					Complex otherValue = otherElement.Value;
					if (Complex.Abs(thisElement.Value - otherValue) > tol)
					{
						return false;
					}
					hasThis = thisEnum.MoveNext();
					if (hasThis)
					{
						thisElement = (CSparseMatrixElement)(thisEnum.Current);
					}
					hasOther = otherEnum.MoveNext();
					if (hasOther)
					{
						otherElement = (CSparseMatrixElement)(otherEnum.Current);
					}
				}
				else if (order == 1)
				{
					if (Complex.Abs(otherElement.Value) > tol)
					{
						return false;
					}
					hasOther = otherEnum.MoveNext();
					if (hasOther)
					{
						otherElement = (CSparseMatrixElement)(otherEnum.Current);
					}
				}
			}
			// Once one side runs out, every entry left on the other side must be near zero.
			while (hasThis)
			{
				if (Complex.Abs(thisElement.Value) > tol)
				{
					return false;
				}
				hasThis = thisEnum.MoveNext();
				if (hasThis)
				{
					thisElement = (CSparseMatrixElement)(thisEnum.Current);
				}
			}
			while (hasOther)
			{
				if (Complex.Abs(otherElement.Value) > tol)
				{
					return false;
				}
				hasOther = otherEnum.MoveNext();
				if (hasOther)
				{
					otherElement = (CSparseMatrixElement)(otherEnum.Current);
				}
			}
			return true;
		}

		public override bool Equals(object obj)
		{
			CSparseMatrix other = obj as CSparseMatrix;
			// Null, or an object that isn't a CSparseMatrix, compares as unequal.
			return !ReferenceEquals(other, null) && IsEqual(other, 1e-09);
		}

		public CSparseMatrix Clone()
		{
			return new CSparseMatrix(this);
		}

		public void RemoveZeros()
		{
			// Uses a tolerance of 1e-15 and shrinks the capacity afterwards.
			RemoveZeros(1e-15, true);
		}

		public void RemoveZeros(double tolerance)
		{
			RemoveZeros(tolerance, true);
		}

		public void FillRandom()
		{
			// Defaults are a density of 0.01, parts drawn from 1 up to 10, and seed 0.
			FillRandom(0.01, 1.0, 10.0, 0);
		}

		public void FillRandom(double density)
		{
			FillRandom(density, 1.0, 10.0, 0);
		}

		public void FillRandom(double density, double lowerBound, double upperBound)
		{
			FillRandom(density, lowerBound, upperBound, 0);
		}

		public override string ToString()
		{
			// Each row ends with " |\n", and the same string closes the matrix, so the output ends
			// in one newline.
			string rightBorder = " |\n", leftBorder = "| ", separator = " ", format = "F3";
			return ToString(CultureInfo.CurrentCulture, format, separator, leftBorder, rightBorder, rightBorder);
		}

		public string ToString(string format)
		{
			string rightBorder = " |\n", leftBorder = "| ", separator = " ";
			return ToString(CultureInfo.CurrentCulture, format, separator, leftBorder, rightBorder, rightBorder);
		}

		public string ToString(string format, string separator)
		{
			string rightBorder = " |\n", leftBorder = "| ";
			return ToString(CultureInfo.CurrentCulture, format, separator, leftBorder, rightBorder, rightBorder);
		}

		public string ToString(string format, string separator, string leftBorder, string rightBorder, string endMatrix)
		{
			return ToString(CultureInfo.CurrentCulture, format, separator, leftBorder, rightBorder, endMatrix);
		}

		public string ToString(IFormatProvider provider, string format)
		{
			string rightBorder = "|\n";
			return ToString(provider, format, " ", "| ", rightBorder, rightBorder);
		}

		public string ToString(IFormatProvider provider, string format, string separator, string leftBorder, string rightBorder, string endMatrix)
		{
			StringBuilder output;
			int i;
			int j;
			int width = 0;
			// The first pass finds the widest formatted real or imaginary part over every cell,
			// stored or not, so that all numbers can be left-padded to one width and line up.
			for (int col = 0; col < mCols; col++)
			{
				for (int row = 0; row < mRows; row++)
				{
					Complex tmp = this[row, col];
					width = Math.Max(width, Math.Max((tmp.Real).ToString(format, provider).Length, (tmp.Imaginary).ToString(format, provider).Length));
				}
			}
			int separatorsLength = separator.Length * (mCols - 1);
			int innerLength = leftBorder.Length + separatorsLength;
			// Each cell prints as "(" + re + "," + im + "i)", which is 2·width + 4 characters, the
			// same as (width + 2)·2. With width 5 that is 14 characters. The total only presizes
			// the builder.
			int rowLength = rightBorder.Length + mCols * (width + 2) * 2 + innerLength;
			output = new StringBuilder(endMatrix.Length + mRows * rowLength);
			j = 0;
			// Every column but the last is followed by the separator. rightBorder goes only
			// between rows, and endMatrix goes after the last row; with zero rows the output is
			// endMatrix alone.
			if (j < mRows)
			{
				do
				{
					output.Append(leftBorder);
					i = 0;
					if (i < mCols - 1)
					{
						do
						{
							output.Append("(");
							output.Append((this[j, i].Real).ToString(format, provider).PadLeft(width));
							output.Append(",");
							output.Append((this[j, i].Imaginary).ToString(format, provider).PadLeft(width));
							output.Append("i)");
							output.Append(separator);
							++i;
						}
						while (i < mCols - 1);
					}
					output.Append("(");
					output.Append((this[j, i].Real).ToString(format, provider).PadLeft(width));
					output.Append(",");
					output.Append((this[j, i].Imaginary).ToString(format, provider).PadLeft(width));
					output.Append("i)");
					if (j < mRows - 1)
					{
						output.Append(rightBorder);
					}
					++j;
				}
				while (j < mRows);
			}
			output.Append(endMatrix);
			return output.ToString();
		}

		/// <summary>
		/// Allocates compressed-row storage with room for capacity entries. A Hermitian matrix
		/// stores its upper triangle only; the indexer mirrors the lower one from it.
		/// </summary>
		private unsafe void Init(int rows, int cols, int capacity, float growFactor, bool hermitian)
		{
			// The product is taken in long, so two large ints can't wrap around before the size
			// check.
			if ((long)rows * cols > NmlConfiguration.MaxSize || capacity > NmlConfiguration.MaxSize)
			{
				throw new InvalidSizeException();
			}
			mRows = rows;
			mCols = cols;
			// A capacity of at least 1 keeps every allocation non-empty.
			mCells = Math.Max(1, capacity);
			// Goes through the property so that the factor is clamped.
			GrowFactor = growFactor;
			_hermitian = hermitian;
			values = NativeMath._malloc_Complex((ulong)mCells);
			columnIndices = NativeMath._malloc_int((ulong)mCells);
			rowPointers = NativeMath._malloc_int((ulong)rows + 1);
		}

		private unsafe void InitSer(SerializationInfo info)
		{
			int[] pointers = (int[])info.GetValue("rowPointers", typeof(int[]));
			int[] columns = (int[])info.GetValue("columnIndices", typeof(int[]));
			double[] data = (double[])info.GetValue("values", typeof(double[]));
			// The capacity becomes the stored count read back, at least 1, rather than the
			// capacity of the matrix that was saved.
			Init(info.GetInt32("rows"), info.GetInt32("cols"), columns.Length, info.GetSingle("growFactor"), info.GetBoolean("hermitian"));
			Marshal.Copy(pointers, 0, new IntPtr(rowPointers), pointers.Length);
			Marshal.Copy(columns, 0, new IntPtr(columnIndices), columns.Length);
			// data holds two doubles per entry, as GetObjectData writes them.
			Marshal.Copy(data, 0, new IntPtr(values), data.Length);
		}

		public unsafe void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Writes only the stored entries, not the spare capacity, but writes every offset in
			// rowPointers.
			int count = NumElements;
			int[] pointers = new int[mRows + 1];
			int[] columns = new int[count];
			double[] data = new double[2 * count];
			Marshal.Copy(new IntPtr(rowPointers), pointers, 0, pointers.Length);
			Marshal.Copy(new IntPtr(columnIndices), columns, 0, count);
			Marshal.Copy(new IntPtr(values), data, 0, data.Length);
			info.AddValue("rows", mRows);
			info.AddValue("cols", mCols);
			info.AddValue("growFactor", _growFactor);
			info.AddValue("hermitian", _hermitian);
			info.AddValue("rowPointers", pointers);
			info.AddValue("columnIndices", columns);
			info.AddValue("values", data);
		}

		/// <summary>
		/// Copies the matrix, its capacity and its settings into storage of its own.
		/// </summary>
		public unsafe CSparseMatrix(CSparseMatrix A)
		{
			Init(A.mRows, A.mCols, A.mCells, A._growFactor, A._hermitian);
			int count = A.NumElements;
			// Copies all mRows + 1 offsets, but only the stored entries; the spare capacity beyond
			// count stays unset.
			for (int i = 0; i <= mRows; i++)
			{
				rowPointers[i] = A.rowPointers[i];
			}
			for (int i = 0; i < count; i++)
			{
				columnIndices[i] = A.columnIndices[i];
				values[i] = A.values[i];
			}
		}

		/// <summary>
		/// The number of stored entries.
		/// </summary>
		internal unsafe int NumElements
		{
			get
			{
				// Taken as a difference, so the count doesn't rest on the first offset being 0.
				return rowPointers[mRows] - rowPointers[0];
			}
		}

		/// <summary>
		/// Where (row, col) is stored, or the bitwise complement of where it would be inserted.
		/// Columns are kept in increasing order within each row.
		/// </summary>
		private unsafe int Find(int row, int col)
		{
			if (row < 0 || row >= mRows || col < 0 || col >= mCols)
			{
				throw new IndexOutOfBoundsException();
			}
			// Scans the row linearly. For example, in a row storing columns 1, 4 and 7, looking
			// for 5 stops at 7's position k and returns ~k, and the setter inserts there.
			int p = rowPointers[row];
			while (p < rowPointers[row + 1] && columnIndices[p] < col)
			{
				p++;
			}
			return (p < rowPointers[row + 1] && columnIndices[p] == col) ? p : ~p;
		}

		public unsafe Complex this[int row, int col]
		{
			get
			{
				// The recursive call swaps the indices so that row < col, so it recurses only
				// once.
				if (_hermitian && row > col)
				{
					return Complex.Conjugate(this[col, row]);
				}
				int p = Find(row, col);
				// A missing cell reads as zero; reading never inserts.
				return (p >= 0) ? (Complex)values[p] : Complex.Zero;
			}
			set
			{
				if (_hermitian && row > col)
				{
					this[col, row] = Complex.Conjugate(value);
					return;
				}
				// Assigning to a missing cell inserts an explicit entry even when the value is
				// zero; RemoveZeros drops such entries.
				int p = Find(row, col);
				if (p < 0)
				{
					p = ~p;
					int count = NumElements;
					if (count == mCells)
					{
						// Growth is by the factor, but by at least one slot. For example, 100
						// slots at 1.2 become 120, and 1 slot at 1.2 becomes ceil(1.2) = 2.
						Grow(Math.Max(count + 1, (int)Math.Ceiling(mCells * (double)_growFactor)));
					}
					// Shifts the tail up by one, working backwards, so that each slot is read
					// before it is overwritten.
					for (int i = count; i > p; i--)
					{
						values[i] = values[i - 1];
						columnIndices[i] = columnIndices[i - 1];
					}
					columnIndices[p] = col;
					// Only later rows' offsets move; row itself keeps its start, because the new
					// entry belongs to it.
					for (int i = row + 1; i <= mRows; i++)
					{
						rowPointers[i]++;
					}
				}
				values[p] = value;
			}
		}

		/// <summary>
		/// Moves the entries into buffers with room for capacity of them.
		/// </summary>
		private unsafe void Grow(int capacity)
		{
			// Also used to shrink, in RemoveZeros, so capacity must be at least the stored count.
			// rowPointers holds offsets only and stays as it is.
			int count = NumElements;
			_NML_Complex* newValues = NativeMath._malloc_Complex((ulong)capacity);
			int* newColumns = NativeMath._malloc_int((ulong)capacity);
			NativeMath.cblas_zcopy(count, values, 1, newValues, 1);
			for (int i = 0; i < count; i++)
			{
				newColumns[i] = columnIndices[i];
			}
			NativeMath._free_mem_int(values);
			NativeMath._free_mem_int(columnIndices);
			values = newValues;
			columnIndices = newColumns;
			mCells = capacity;
		}

		/// <summary>
		/// The entries of op(this) in storage order; with mirror set, a Hermitian matrix also gives
		/// the lower triangle it doesn't store.
		/// </summary>
		private List<CSparseMatrixElement> Entries(TransposeMode mode, bool mirror)
		{
			List<CSparseMatrixElement> entries = new List<CSparseMatrixElement>();
			CSparseMatrixEnum walker = new CSparseMatrixEnum(this);
			while (walker.MoveNext())
			{
				CSparseMatrixElement e = (CSparseMatrixElement)walker.Current;
				AddEntry(entries, mode, e.Row, e.Col, e.Value);
				// Diagonal entries aren't mirrored, so they aren't listed twice.
				if (mirror && _hermitian && e.Row != e.Col)
				{
					AddEntry(entries, mode, e.Col, e.Row, Complex.Conjugate(e.Value));
				}
			}
			return entries;
		}

		private static void AddEntry(List<CSparseMatrixElement> entries, TransposeMode mode, int row, int col, Complex value)
		{
			if (mode == TransposeMode.NotTransposed)
			{
				entries.Add(new CSparseMatrixElement(row, col, value));
			}
			else
			{
				// Transposed swaps the indices; any other mode besides NotTransposed also
				// conjugates the value.
				entries.Add(new CSparseMatrixElement(col, row, (mode == TransposeMode.Transposed) ? value : Complex.Conjugate(value)));
			}
		}

		private static int OpRows(TransposeMode mode, CSparseMatrix A)
		{
			return (mode == TransposeMode.NotTransposed) ? A.mRows : A.mCols;
		}

		private static int OpCols(TransposeMode mode, CSparseMatrix A)
		{
			return (mode == TransposeMode.NotTransposed) ? A.mCols : A.mRows;
		}

		/// <summary>
		/// A + alpha·op(B). The sum stays Hermitian when both are and alpha is real.
		/// </summary>
		public static CSparseMatrix Add(CSparseMatrix A, Complex alpha, TransposeMode transB, CSparseMatrix B)
		{
			// op(B) must match A's shape; a transposed B is compared with its dimensions swapped.
			if (OpRows(transB, B) != A.mRows || OpCols(transB, B) != A.mCols)
			{
				throw new SizeMismatchException();
			}
			bool hermitian = A._hermitian && B._hermitian && alpha.Imaginary == 0;
			// Starts with room for both inputs' stored entries; the indexer grows the buffers if
			// mirrored entries need more.
			CSparseMatrix z = new CSparseMatrix(A.mRows, A.mCols, A.NumElements + B.NumElements, A._growFactor);
			z._hermitian = hermitian;
			// A Hermitian result needs only the inputs' stored upper triangles. Transposed entries
			// of B that land below the diagonal are folded back by the indexer as conjugates,
			// which yields conj(B)'s upper cell, the correct value for Bᵀ.
			foreach (CSparseMatrixElement e in A.Entries(TransposeMode.NotTransposed, !hermitian))
			{
				// += reads the cell and then writes it, so entries at the same position add up
				// rather than overwrite each other.
				z[e.Row, e.Col] += e.Value;
			}
			foreach (CSparseMatrixElement e in B.Entries(transB, !hermitian))
			{
				z[e.Row, e.Col] += alpha * e.Value;
			}
			return z;
		}

		/// <summary>
		/// alpha·A. The product stays Hermitian when A is and alpha is real.
		/// </summary>
		public static CSparseMatrix Multiply(CSparseMatrix A, Complex alpha)
		{
			bool hermitian = A._hermitian && alpha.Imaginary == 0;
			CSparseMatrix z = new CSparseMatrix(A.mRows, A.mCols, A.NumElements, A._growFactor);
			z._hermitian = hermitian;
			// Both triangles are expanded only when the result loses the Hermitian flag, since it
			// then stores every cell.
			foreach (CSparseMatrixElement e in A.Entries(TransposeMode.NotTransposed, !hermitian))
			{
				z[e.Row, e.Col] = alpha * e.Value;
			}
			return z;
		}

		/// <summary>
		/// The sparse product op(A)·B.
		/// </summary>
		public static CSparseMatrix Multiply(TransposeMode transA, CSparseMatrix A, CSparseMatrix B)
		{
			if (OpCols(transA, A) != B.mRows)
			{
				throw new SizeMismatchException();
			}
			// Buckets B's entries by row, with Hermitian operands fully expanded, so each entry a
			// of op(A) meets just row a.Col of B. The result is never flagged Hermitian.
			List<CSparseMatrixElement>[] rowsOfB = new List<CSparseMatrixElement>[B.mRows];
			foreach (CSparseMatrixElement e in B.Entries(TransposeMode.NotTransposed, true))
			{
				(rowsOfB[e.Row] = rowsOfB[e.Row] ?? new List<CSparseMatrixElement>()).Add(e);
			}
			// Keys are row·B.mCols + col in long, so large sizes can't overflow. Sorted keys run
			// in row-major order, so each write into z lands at the end of storage and nothing
			// shifts.
			SortedDictionary<long, Complex> sums = new SortedDictionary<long, Complex>();
			foreach (CSparseMatrixElement a in A.Entries(transA, true))
			{
				if (rowsOfB[a.Col] == null)
				{
					continue;
				}
				foreach (CSparseMatrixElement b in rowsOfB[a.Col])
				{
					long key = (long)a.Row * B.mCols + b.Col;
					Complex sum;
					// Leaves sum at zero when the key is new.
					sums.TryGetValue(key, out sum);
					sums[key] = sum + a.Value * b.Value;
				}
			}
			CSparseMatrix z = new CSparseMatrix(OpRows(transA, A), B.mCols, sums.Count, A._growFactor);
			foreach (KeyValuePair<long, Complex> sum in sums)
			{
				z[(int)(sum.Key / B.mCols), (int)(sum.Key % B.mCols)] = sum.Value;
			}
			return z;
		}

		/// <summary>
		/// C = alpha·op(A)·B + beta·C.
		/// </summary>
		public static unsafe void Multiply(Complex alpha, TransposeMode transA, CSparseMatrix A, CMatrix B, Complex beta, CMatrix C)
		{
			if (OpCols(transA, A) != B.mRows || OpRows(transA, A) != C.mRows || B.mCols != C.mCols)
			{
				throw new SizeMismatchException();
			}
			// beta·C is formed first, so the loop adds alpha·op(A)·B on top of it.
			Scale(C.nativeData, C.mCells, beta);
			foreach (CSparseMatrixElement e in A.Entries(transA, true))
			{
				for (int j = 0; j < B.mCols; j++)
				{
					// Dense data is column-major: element (r, j) sits at r + j·rows. For example,
					// with 4 rows, (1, 2) is at index 9.
					C.nativeData[e.Row + j * C.mRows] = C.nativeData[e.Row + j * C.mRows] + alpha * e.Value * B.nativeData[e.Col + j * B.mRows];
				}
			}
		}

		/// <summary>
		/// y = alpha·op(A)·x + beta·y.
		/// </summary>
		public static unsafe void Multiply(Complex alpha, TransposeMode transA, CSparseMatrix A, CVector x, Complex beta, CVector y)
		{
			if (OpCols(transA, A) != x.Length || OpRows(transA, A) != y.Length)
			{
				throw new SizeMismatchException();
			}
			// Scaling first lets the loop add into y in place.
			Scale(y.nativeData, y.Length, beta);
			foreach (CSparseMatrixElement e in A.Entries(transA, true))
			{
				y.nativeData[e.Row] = y.nativeData[e.Row] + alpha * e.Value * x.nativeData[e.Col];
			}
		}

		/// <summary>
		/// Multiplies by beta; a zero beta clears the data, so that what it held is never read.
		/// </summary>
		private static unsafe void Scale(_NML_Complex* data, int count, Complex beta)
		{
			for (int i = 0; i < count; i++)
			{
				data[i] = (beta == Complex.Zero) ? Complex.Zero : beta * data[i];
			}
		}

		/// <summary>
		/// Drops the stored entries whose magnitude is at most tolerance; with shrink set the
		/// capacity then fits the entries that are left.
		/// </summary>
		public unsafe void RemoveZeros(double tolerance, bool shrink)
		{
			int kept = 0, start = 0;
			for (int row = 0; row < mRows; row++)
			{
				// The old end offset is read before rowPointers[row + 1] is overwritten with kept,
				// and it carries into start for the next row.
				int end = rowPointers[row + 1];
				for (int p = start; p < end; p++)
				{
					// An entry whose magnitude equals tolerance is dropped. Because kept never
					// passes p, compacting forward never overwrites an entry that hasn't been read
					// yet.
					if (Complex.Abs(values[p]) > tolerance)
					{
						values[kept] = values[p];
						columnIndices[kept] = columnIndices[p];
						kept++;
					}
				}
				rowPointers[row + 1] = kept;
				start = end;
			}
			if (shrink)
			{
				// Reallocates to exactly the kept count, at least 1.
				Grow(Math.Max(1, kept));
			}
		}

		/// <summary>
		/// Sets each cell with probability density to a value whose real and imaginary parts are
		/// uniform from lowerBound up to upperBound. A seed of 0 draws from the library's shared
		/// generator. A Hermitian matrix gets its upper triangle filled, with a real diagonal.
		/// </summary>
		public void FillRandom(double density, double lowerBound, double upperBound, int seed)
		{
			Random random = RandomServer.GetRandom(seed);
			for (int row = 0; row < mRows; row++)
			{
				// A Hermitian matrix fills only cells with col ≥ row; the indexer mirrors the rest
				// on reading.
				for (int col = _hermitian ? row : 0; col < mCols; col++)
				{
					if (random.NextDouble() < density)
					{
						double re = lowerBound + (upperBound - lowerBound) * random.NextDouble();
						// The imaginary part is drawn even on a Hermitian diagonal, so each chosen
						// cell takes three draws in every case.
						double im = lowerBound + (upperBound - lowerBound) * random.NextDouble();
						// Overwrites a cell that is already stored; cells that aren't chosen keep
						// their values.
						this[row, col] = new Complex(re, (_hermitian && row == col) ? 0 : im);
					}
				}
			}
		}

		[HandleProcessCorruptedStateExceptions()]
		protected virtual void Dispose(bool disposing)
		{
			// Only the disposing path sets _disposed, so a second Dispose call skips the freeing.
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
			// The finalizer is suppressed because the native memory has already been freed.
			GC.SuppressFinalize(this);
		}
	}
}
