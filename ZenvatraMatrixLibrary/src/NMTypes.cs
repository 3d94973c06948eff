/*
 * Public option enums and callback delegate types for the matrix library. Every enum value is set
 * explicitly, so each member keeps its number if the members are reordered.
 */
using Zenvatra.MatrixLibrary.Licensing;
using System.Runtime.CompilerServices;

namespace Zenvatra.MatrixLibrary
{
  public enum BalanceType
  {
    None = 0,
    Scale = 1,
    Permute = 2,
    /// <summary>
    /// Both has the value 3, which is Scale (1) plus Permute (2).
    /// </summary>
    Both = 3
  }

  public enum ConcatenateMode
  {
    Vertically = 1,
    /// <summary>
    /// Horizontally is 0, so an uninitialized ConcatenateMode field reads as Horizontally.
    /// </summary>
    Horizontally = 0,
  }

  public delegate double DoubleFunction1Dbl(double value);
  public delegate double DoubleFunction1Dbl1Int(double value, int index);
  public delegate double DoubleFunction1Dbl2Int(double value, int index1, int index2);
  public delegate double DoubleFunction2Dbl(double value1, double value2);
  public delegate double DoubleFunction2Dbl2Int(double value1, double value2, int index1, int index2);

  public enum FactorizationStrategy
  {
    ComputeWhenNeeded = 1,
    ComputeAlways = 0,
  }

  public enum FillInReducingMethod
  {
    ParallelNestedDissection = 3,
    NestedDissection = 2,
    /// <summary>
    /// No member has the value 1.
    /// </summary>
    MinimumDegree = 0
  }

  public enum MatrixType
  {
    Indefinite = 3,
    PositiveDefinite = 2,
    StructurallySymmetric = 1,
    Unsymmetric = 0,
  }

  public enum NormType
  {
    FrobeniusNorm = 0,
    InfinityNorm = 1,
    OneNorm = 2,
    MaxAbsValue = 3
  }

  public enum NormalizeMode
  {
    ZScores = 0,
    UnitLength = 1,
    MaximumOne = 2
  }
}
