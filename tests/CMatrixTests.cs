using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace Zenvatra.MatrixLibrary.Tests
{
    public class CMatrixTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so Licensed.Begin runs before every test.
        /// </summary>
        public CMatrixTests()
        {
            Licensed.Begin();
        }

        private static readonly Complex I = Complex.ImaginaryOne;

        /// <summary>
        /// Round-trips through BinaryFormatter to check [Serializable] support; CSparseMatrixTests
        /// uses it too.
        /// </summary>
        internal static T RoundTrip<T>(T value)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        [Fact]
        public void ConvertsFromAndToTwoDimensionalArrays()
        {
            var array = new Complex[,] { { 1, I }, { 2, 3 - I }, { -1, 0 } };
            CMatrix a = array;
            Assert.Equal(3, a.Rows);
            Assert.Equal(2, a.Cols);
            Assert.False(a.IsSquare);
            Assert.Equal(array, (Complex[,])a);
            // A matrix with zero rows is refused.
            Assert.Throws<InvalidSizeException>(() => (CMatrix)new Complex[0, 2]);
        }

        [Fact]
        public void AdditionSubtractionAndNegation()
        {
            CMatrix a = new Complex[,] { { 1, I }, { 2, 3 } };
            CMatrix b = new Complex[,] { { 1, 1 }, { I, -3 } };
            Assert.True(CMatrix.Add(a, b) == new Complex[,] { { 2, 1 + I }, { 2 + I, 0 } });
            Assert.True(CMatrix.Subtract(a, b) == new Complex[,] { { 0, I - 1 }, { 2 - I, 6 } });
            Assert.True(CMatrix.Negate(a) == new Complex[,] { { -1, -I }, { -2, -3 } });
            // Plus returns a copy with its own storage, while unary + returns the same instance.
            CMatrix plus = CMatrix.Plus(a);
            Assert.True(plus == a);
            Assert.NotEqual(a.DataPtr, plus.DataPtr);
            Assert.Same(a, +a);
            Assert.Throws<SizeMismatchException>(() => a + new CMatrix(2, 3));
            Assert.Throws<SizeMismatchException>(() => a - new CMatrix(3, 2));
        }

        [Fact]
        public void ProductsWithMatricesAndVectorsOnEitherSide()
        {
            CMatrix a = new Complex[,] { { 1, I, 0 }, { 2, 0, -1 } };
            CMatrix b = new Complex[,] { { 1, 0 }, { 0, I }, { 1, 1 } };
            // Row 0 of a times the columns of b: 1·1 + i·0 + 0·1 = 1 and 1·0 + i·i + 0·1 = -1.
            CMatrix ab = new Complex[,] { { 1, -1 }, { 1, -1 } };
            Assert.True(a * b == ab);
            Assert.True(CMatrix.Multiply(a, b) == ab);
            Assert.True(a.Times(b) == ab);
            Matrix real = new CMatrix(new Complex[,] { { 1, 0 }, { 0, 2 }, { 1, 1 } }).Real();
            Assert.True(a * real == new Complex[,] { { 1, 2 * I }, { 1, -1 } });
            Assert.True(CMatrix.Multiply(a, real) == new Complex[,] { { 1, 2 * I }, { 1, -1 } });
            CVector x = new Complex[] { 1, I, 2 };
            // Row 0: 1 + i·i + 0 = 0; row 1: 2 + 0 - 2 = 0.
            Assert.Equal(new Complex[] { 0, 0 }, (Complex[])(a * x));
            Assert.Equal(new Complex[] { 0, 0 }, (Complex[])CMatrix.Multiply(a, x));
            Assert.True(a.Times(x) == new Complex[,] { { 0 }, { 0 } });
            CVector y = new Complex[] { 1, I };
            // A row vector times a: column 0 gives 1 + 2i, column 1 gives i, column 2 gives -i.
            Assert.Equal(new Complex[] { 1 + 2 * I, I, -I }, (Complex[])(y * a));
            Assert.Equal(new Complex[] { 1 + 2 * I, I, -I }, (Complex[])CMatrix.Multiply(y, a));
            // A 2x3 times a 2x3 has no matching inner size.
            Assert.Throws<SizeMismatchException>(() => a * a);
            Assert.Throws<SizeMismatchException>(() => a * y);
            Assert.Throws<SizeMismatchException>(() => x * a);
        }

        [Fact]
        public void MultiplyAccumulatesWithTransposeModes()
        {
            CMatrix a = new Complex[,] { { 1, I }, { 0, 2 } };
            CMatrix c = new Complex[,] { { 1, 1 }, { 1, 1 } };
            CMatrix.Multiply(2, TransposeMode.ConjugateTransposed, a, TransposeMode.Transposed, a, 1, c);
            // a^H * a^T = [1 0; -i 2] * [1 0; i 2] = [1 0; -i+2i 4]
            Assert.True(c == new Complex[,] { { 3, 1 }, { 1 + 2 * I, 9 } });
            // A target of the wrong shape is refused even when beta is 0.
            Assert.Throws<SizeMismatchException>(() =>
                CMatrix.Multiply(1, TransposeMode.NotTransposed, a, TransposeMode.NotTransposed, a, 0, new CMatrix(2, 3)));
        }

        [Fact]
        public void ScalarDivisionWorksElementByElement()
        {
            CMatrix a = new Complex[,] { { 2, 4 * I } };
            Assert.True(CMatrix.Divide(a, 2) == new Complex[,] { { 1, 2 * I } });
            // The scalar is divided by each element: 4 / 2 = 2 and 4 / 4i = -i.
            Assert.True(CMatrix.Divide(4, a) == new Complex[,] { { 2, -I } });
        }

        [Fact]
        public void RealPartAndDiagonal()
        {
            CMatrix a = new Complex[,] { { 1 + I, 2, 3 }, { 4, 5 - I, 6 } };
            Assert.True(a.Real().ToCMatrix() == new Complex[,] { { 1, 2, 3 }, { 4, 5, 6 } });
            // A 2x3 matrix has min(2, 3) = 2 diagonal elements.
            Assert.Equal(new Complex[] { 1 + I, 5 - I }, (Complex[])a.Diagonal());
            Assert.Equal(new Complex[] { 1, 4 }, (Complex[])new CMatrix(new Complex[,] { { 1, 2 }, { 3, 4 } }).Diagonal());
            Assert.Equal(new Complex[] { 1 + I, 5 - I }, (Complex[])a.Transpose().Diagonal());
        }

        [Fact]
        public void ConcatenatesBothWays()
        {
            CMatrix a = new Complex[,] { { 1, 2 }, { 3, 4 } };
            CMatrix b = new Complex[,] { { 5 }, { 6 } };
            Assert.True(CMatrix.Concatenate(a, b) == new Complex[,] { { 1, 2, 5 }, { 3, 4, 6 } });
            Assert.True(CMatrix.Concatenate(a, b.Transpose(), ConcatenateMode.Vertically)
                == new Complex[,] { { 1, 2 }, { 3, 4 }, { 5, 6 } });
            // Stacking vertically needs equal column counts, and a has 2 where b has 1.
            Assert.Throws<SizeMismatchException>(() => CMatrix.Concatenate(a, b, ConcatenateMode.Vertically));
            Assert.Throws<SizeMismatchException>(() => CMatrix.Concatenate(a, b.Transpose()));
        }

        [Fact]
        public void SettingRowsAndColsKeepsTheOverlap()
        {
            CMatrix a = new Complex[,] { { 1, 2 }, { 3, 4 } };
            // New rows are zero-filled; shrinking Cols drops the extra columns.
            a.Rows = 3;
            Assert.True(a == new Complex[,] { { 1, 2 }, { 3, 4 }, { 0, 0 } });
            a.Cols = 1;
            Assert.True(a == new Complex[,] { { 1 }, { 3 }, { 0 } });
        }

        [Fact]
        public void EqualityWithinATolerance()
        {
            CMatrix a = new Complex[,] { { 1, I }, { I, 2 } };
            // The difference of 1e-12 is inside the default tolerance but outside 1e-13.
            CMatrix near = new Complex[,] { { 1 + 1e-12, I }, { I, 2 } };
            Assert.True(a == near);
            Assert.True(a.IsEqual(near));
            Assert.False(a.IsEqual(near, 1e-13));
            Assert.True(a != new CMatrix(new Complex[,] { { 1, I, 0 }, { I, 2, 0 } }));
            Assert.True(a.Equals(near));
            Assert.False(a.Equals(null));
            Assert.False(a.Equals("a"));
            Assert.False(a == null);
            // Symmetry compares without conjugation: i off the diagonal makes a symmetric but not
            // Hermitian, and i with -i does the reverse.
            Assert.True(a.IsSymmetric());
            Assert.False(a.IsHermitian());
            CMatrix h = new Complex[,] { { 1, I }, { -I, 2 } };
            Assert.True(h.IsHermitian());
            Assert.False(h.IsSymmetric());
            Assert.False(new CMatrix(2, 3).IsSymmetric());
        }

        [Fact]
        public void ToStringOverloadsWriteCellsAsTheSparseMatrixDoes()
        {
            CMatrix a = new Complex[,] { { 1, -I }, { 2.5, 0 } };
            CSparseMatrix s = new CSparseMatrix(2, 2);
            s[0, 0] = 1;
            s[0, 1] = -I;
            s[1, 0] = 2.5;
            // CurrentCulture is per thread, so it is restored in finally to keep later tests on
            // this thread unaffected.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal(s.ToString(), a.ToString());
                Assert.Equal("| ( 1.000, 0.000i) ( 0.000,-1.000i) |\n| ( 2.500, 0.000i) ( 0.000, 0.000i) |\n", a.ToString());
                Assert.Equal(s.ToString("F1"), a.ToString("F1"));
                Assert.Equal(s.ToString("F1", ";"), a.ToString("F1", ";"));
                Assert.Equal(s.ToString("F0", ",", "[", "]", "}"), a.ToString("F0", ",", "[", "]", "}"));
                // de-DE writes a comma as the decimal separator, so it sits next to the comma
                // between the parts.
                Assert.Equal("| ( 1,0, 0,0i) ( 0,0,-1,0i) |\n| ( 2,5, 0,0i) ( 0,0, 0,0i) |\n",
                    a.ToString(new CultureInfo("de-DE"), "F1"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FillRandomCloneSerializationAndDispose()
        {
            CMatrix a = new CMatrix(4, 3);
            a.FillRandom(2, 3);
            foreach (Complex value in a.ToArray())
            {
                Assert.InRange(value.Real, 2, 3);
                Assert.InRange(value.Imaginary, 2, 3);
            }
            a.FillRandom();
            CMatrix clone = a.Clone();
            Assert.True(clone == a);
            Assert.NotEqual(a.DataPtr, clone.DataPtr);
            CMatrix back = RoundTrip(a);
            Assert.Equal(a.ToArray(), back.ToArray());
            long before = Licensed.SettledMemory();
            back.Dispose();
            back.Dispose();
            Assert.Equal(IntPtr.Zero, back.DataPtr);
            // Each complex element is 16 bytes, so disposing a 4x3 matrix returns 192 bytes. The
            // second Dispose must return nothing more.
            Assert.Equal(before - 4 * 3 * 16, NmlConfiguration.TotalMemory);
        }
    }
}
