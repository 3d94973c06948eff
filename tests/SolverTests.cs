using System;
using System.Numerics;
using Xunit;

namespace Zenvatra.MatrixLibrary.Tests
{
    public class SolverTests
    {
        public SolverTests()
        {
            Licensed.Begin();
        }

        private static readonly Complex I = Complex.ImaginaryOne;

        private static CMatrix Square()
        {
            return new Complex[,] { { 4, 1 + I, 0 }, { 1 - I, 3, 2 * I }, { 2, -I, 5 } };
        }

        [Fact]
        public void SolvesASquareSystemWithSeveralRightHandSides()
        {
            CMatrix a = Square();
            CMatrix x = new Complex[,] { { 1, 2 }, { I, -1 }, { 3 - I, 0 } };
            CMatrix b = a * x;
            Assert.True(a.Solve(b).IsEqual(x, 1e-12));
            Assert.True(CMatrix.LDivide(a, b).IsEqual(x, 1e-12));
        }

        [Fact]
        public void SolvesATallSystemInTheLeastSquaresSense()
        {
            CMatrix a = new Complex[,] { { 1, 0 }, { 0, 1 }, { 1, 1 } };
            CMatrix b = new Complex[,] { { 1 }, { 2 }, { 4 } };
            // Normal equations: [2 1; 1 2] x = [5; 6]
            Assert.True(a.Solve(b).IsEqual(new Complex[,] { { 4.0 / 3 }, { 7.0 / 3 } }, 1e-12));
        }

        [Fact]
        public void SolvesAWideSystemWithTheMinimumNormSolution()
        {
            CMatrix a = new Complex[,] { { 1, I, 0 }, { 0, 1, 1 } };
            CMatrix b = new Complex[,] { { 2 }, { 3 + I } };
            CMatrix x = a.Solve(b);
            Assert.True((a * x).IsEqual(b, 1e-12));
            Assert.True(a.PseudoInverse().Times(b).IsEqual(x, 1e-12));
        }

        [Fact]
        public void ASingularSquareSystemStillGetsASolution()
        {
            CMatrix a = new Complex[,] { { 1, 2 }, { 2, 4 } };
            CMatrix b = new Complex[,] { { 1 }, { 2 } };
            Assert.True(a.Solve(b).IsEqual(new Complex[,] { { 0.2 }, { 0.4 } }, 1e-12));
        }

        [Fact]
        public void DivisionsCheckTheirSizes()
        {
            CMatrix a = Square();
            CMatrix x = new Complex[,] { { 1, I, 2 }, { 0, 1, -1 } };
            Assert.True(CMatrix.Divide(x * a, a).IsEqual(x, 1e-12));
            Assert.True(((x * a) / a).IsEqual(x, 1e-12));
            Assert.Throws<SizeMismatchException>(() => CMatrix.LDivide(a, x));
            Assert.Throws<SizeMismatchException>(() => CMatrix.Divide(a, x.Transpose()));
            Assert.Throws<SizeMismatchException>(() => a.Solve(x));
        }

        [Fact]
        public void InverseTimesTheMatrixIsTheIdentity()
        {
            CMatrix a = Square();
            CMatrix identity = new Complex[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            Assert.True((a * a.Inverse()).IsEqual(identity, 1e-12));
            Assert.Throws<SingularMatrixException>(() => new CMatrix(new Complex[,] { { 1, 2 }, { 2, 4 } }).Inverse());
        }

        [Fact]
        public void Determinants()
        {
            CMatrix a = new Complex[,] { { 0, 2 }, { 3, I } };
            Assert.Equal(-6, a.Determinant().Real, 12);
            Assert.Equal(Complex.Zero, new CMatrix(new Complex[,] { { 1, 2 }, { 2, 4 } }).Determinant());
            Assert.Throws<NotSquareMatrixException>(() => new CMatrix(2, 3).Determinant());
        }

        [Fact]
        public void PseudoInverseMeetsItsDefiningEquation()
        {
            CMatrix a = new Complex[,] { { 1, 2, I }, { 2, 4, 2 * I } };
            Assert.True((a * a.PseudoInverse() * a).IsEqual(a, 1e-12));
            CMatrix b = new Complex[,] { { 1, 0 }, { 0, 1e-20 } };
            Assert.True(b.PseudoInverse(1e-10).IsEqual(new Complex[,] { { 1, 0 }, { 0, 0 } }, 1e-12));
        }

        [Fact]
        public void RankOfFullAndDeficientMatrices()
        {
            Assert.Equal(3, Square().Rank());
            Assert.Equal(1, new CMatrix(new Complex[,] { { 1, 2, I }, { 2, 4, 2 * I } }).Rank());
        }

        [Fact]
        public void CSymEigenHoldsNothingUntilComputedAndDisposesTwice()
        {
            var eigen = new CSymEigen();
            Assert.Null(eigen.Eigenvectors);
            eigen.Dispose();
            eigen.Dispose();
        }
    }
}
