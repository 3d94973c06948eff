/*
 * Sort direction choice, with Ascending as the default zero value.
 */
namespace Zenvatra.MatrixLibrary
{
	public enum SortOrder
	{
		Ascending,
		Descending
	}
}
