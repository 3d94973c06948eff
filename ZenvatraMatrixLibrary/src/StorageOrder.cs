/*
 * Row-major or column-major element layout; RowMajor is the zero default.
 */
namespace Zenvatra.MatrixLibrary
{
	public enum StorageOrder
	{
		RowMajor,
		ColumnMajor
	}
}
