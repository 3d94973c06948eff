/*
 * Declares delegate types for functions that return a Complex value, taking one or two Complex
 * arguments and, in some variants, one or two int indices.
 */
using System.Numerics;

namespace Zenvatra.MatrixLibrary
{
    public delegate Complex ComplexFunction1Cmp(Complex value);
    public delegate Complex ComplexFunction1Cmp1Int(Complex value, int index);
    public delegate Complex ComplexFunction1Cmp2Int(Complex value, int index1, int index2);
    public delegate Complex ComplexFunction2Cmp(Complex value1, Complex value2);
    public delegate Complex ComplexFunction2Cmp2Int(Complex value1, Complex value2, int index1, int index2);
}
