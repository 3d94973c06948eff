/*
 * Uses an operand as is, transposed, or conjugate-transposed; NotTransposed is zero.
 */
namespace Zenvatra.MatrixLibrary
{
	public enum TransposeMode
	{
		NotTransposed,
		Transposed,
		ConjugateTransposed
	}
}
