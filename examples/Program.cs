using System;
using System.Numerics;
using Zenvatra.MatrixLibrary;
using Zenvatra.MatrixLibrary.Licensing;

// A caller's use of the library: a vector, a complex product and solve, and a sparse product.
internal static class Program
{
    private static int Main()
    {
        try
        {
            Vector v = new double[] { 3, 4 };
            Console.Write("v = " + v + "|v| = " + v.Norm() + "\n");

            // A is 2x2 and B is 2x1, so both A * B and A \ B are 2x1.
            CMatrix a = new Complex[,] { { 4, Complex.ImaginaryOne }, { 2, 3 } };
            CMatrix b = new Complex[,] { { 1 }, { 2 } };
            Console.Write("A * B =\n" + a * b);
            Console.Write("A \\ B =\n" + a.Solve(b));

            CSparseMatrix s = new CSparseMatrix(2, 2);
            s[0, 0] = 2;
            s[1, 1] = Complex.ImaginaryOne;
            // S is diagonal, so S * A scales row 0 by 2 and row 1 by i.
            Console.Write("S * A =\n" + s * a);
            return 0;
        }
        catch (LicenseException refusal)
        {
            Console.WriteLine("The library's licence check refused: " + refusal.Message);
            return 1;
        }
    }
}
