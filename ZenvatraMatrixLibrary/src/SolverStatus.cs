/*
 * Solver result codes: Success is zero, and each failure kind is nonzero.
 */
namespace Zenvatra.MatrixLibrary
{
	public enum SolverStatus
	{
		OtherError = 5,
		ZeroPivot = 4,
		ReorderingProblem = 3,
		OutOfMemory = 2,
		InputInconsistent = 1,
		Success = 0
	}
}
