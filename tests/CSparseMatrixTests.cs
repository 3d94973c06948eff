using System;
using System.Globalization;
using System.Numerics;
using Xunit;

namespace Zenvatra.MatrixLibrary.Tests
{
    public class CSparseMatrixTests
    {
        public CSparseMatrixTests()
        {
            Licensed.Begin();
        }

        private static readonly Complex I = Complex.ImaginaryOne;

        /// <summary>
        /// Columns are filled right to left, so each entry lands ahead of those already in its row,
        /// starting from capacity 1.
        /// </summary>
        private static CSparseMatrix Make(Complex[,] cells)
        {
            var m = new CSparseMatrix(cells.GetLength(0), cells.GetLength(1), 1, 1f);
            for (int i = 0; i < cells.GetLength(0); i++)
                for (int j = cells.GetLength(1) - 1; j >= 0; j--)
                    if (cells[i, j] != Complex.Zero)
                        m[i, j] = cells[i, j];
            return m;
        }

        /// <summary>
        /// Reads every cell through the indexer, zeros included.
        /// </summary>
        private static Complex[,] Cells(CSparseMatrix m)
        {
            var cells = new Complex[m.Rows, m.Cols];
            for (int i = 0; i < m.Rows; i++)
                for (int j = 0; j < m.Cols; j++)
                    cells[i, j] = m[i, j];
            return cells;
        }

        [Fact]
        public void ConstructorsSetShapeCapacityAndGrowFactor()
        {
            // Capacity defaults to 100 unless given; the default matrix is 1x1 with capacity 1.
            Assert.Equal(new[] { 1, 1, 1 }, Shape(new CSparseMatrix()));
            Assert.Equal(new[] { 2, 3, 100 }, Shape(new CSparseMatrix(2, 3)));
            Assert.Equal(new[] { 2, 3, 7 }, Shape(new CSparseMatrix(2, 3, 7)));
            Assert.Equal(new[] { 4, 4, 100 }, Shape(new CSparseMatrix(4, true)));
            Assert.True(new CSparseMatrix(4, true).Hermitian);
            // GrowFactor is kept within [1, 4]: 9 becomes 4, 0.5 becomes 1, and 1.5 stays.
            var m = new CSparseMatrix(2, 2, 5, 9f);
            Assert.Equal(4f, m.GrowFactor);
            m.GrowFactor = 0.5f;
            Assert.Equal(1f, m.GrowFactor);
            m.GrowFactor = 1.5f;
            Assert.Equal(1.5f, m.GrowFactor);
        }

        private static int[] Shape(CSparseMatrix m)
        {
            return new[] { m.Rows, m.Cols, m.Capacity };
        }

        [Fact]
        public void EntriesGrowPastTheCapacity()
        {
            // Capacity 2 with factor 2: the third distinct entry grows it to 4. Overwriting (0, 1)
            // adds none, so the fifth entry is the first that grows it to 8.
            var m = new CSparseMatrix(3, 3, 2, 2f);
            m[2, 2] = 9;
            m[0, 1] = I;
            m[1, 0] = 3;
            m[0, 0] = 1;
            m[0, 1] = 2 * I;
            Assert.Equal(4, m.Capacity);
            m[2, 0] = 5;
            Assert.Equal(8, m.Capacity);
            Assert.Equal(new Complex[,] { { 1, 2 * I, 0 }, { 3, 0, 0 }, { 5, 0, 9 } }, Cells(m));
            // Reading outside the shape throws as writing does.
            Assert.Throws<IndexOutOfBoundsException>(() => m[3, 0]);
            Assert.Throws<IndexOutOfBoundsException>(() => m[0, -1] = 1);
        }

        [Fact]
        public void AHermitianMatrixMirrorsItsLowerTriangle()
        {
            // Only the lower triangle is stored; (0, 1) reads back as the conjugate of (1, 0), 2 +
            // i.
            var h = new CSparseMatrix(2, true);
            h[1, 0] = 2 - I;
            h[0, 0] = 1;
            Assert.Equal(new Complex[,] { { 1, 2 + I }, { 2 - I, 0 } }, Cells(h));
            var general = Make(new Complex[,] { { 1, 2 + I }, { 2 - I, 0 } });
            // Adding a general zero matrix gives the full, mirrored matrix.
            Assert.Equal(Cells(general), Cells(h + new CSparseMatrix(2, 2)));
            Assert.Equal(Cells(general * general), Cells(h * h));
            Assert.True(-(-h) == h);
        }

        [Fact]
        public void AdditionSubtractionNegationAndScaling()
        {
            var a = Make(new Complex[,] { { 1, 0 }, { 0, I } });
            var b = Make(new Complex[,] { { 0, 2 }, { 0, I } });
            Assert.Equal(new Complex[,] { { 1, 2 }, { 0, 2 * I } }, Cells(a + b));
            Assert.Equal(new Complex[,] { { 1, 2 }, { 0, 2 * I } }, Cells(CSparseMatrix.Add(a, b)));
            Assert.Equal(new Complex[,] { { 1, -2 }, { 0, 0 } }, Cells(a - b));
            Assert.Equal(new Complex[,] { { 1, -2 }, { 0, 0 } }, Cells(CSparseMatrix.Subtract(a, b)));
            // a + i·b^H: b^H = [0 0; 2 -i], and i times that is [0 0; 2i 1].
            Assert.Equal(new Complex[,] { { 1, 0 }, { 2 * I, 1 + I } }, Cells(CSparseMatrix.Add(a, I, TransposeMode.ConjugateTransposed, b)));
            Assert.Equal(new Complex[,] { { -1, 0 }, { 0, -I } }, Cells(-a));
            Assert.Equal(new Complex[,] { { -1, 0 }, { 0, -I } }, Cells(CSparseMatrix.Negate(a)));
            Assert.Equal(new Complex[,] { { I, 0 }, { 0, -1 } }, Cells(I * a));
            Assert.Equal(new Complex[,] { { I, 0 }, { 0, -1 } }, Cells(a * I));
            var plus = +a;
            // Unlike CMatrix, unary + here gives a separate copy.
            Assert.NotSame(a, plus);
            Assert.True(plus == a);
            Assert.Throws<SizeMismatchException>(() => a + new CSparseMatrix(2, 3));
        }

        [Fact]
        public void ProductsWithSparseDenseAndVectors()
        {
            var a = Make(new Complex[,] { { 1, 0, I }, { 0, 2, 0 } });
            var b = Make(new Complex[,] { { 0, 1 }, { 3, 0 }, { I, 0 } });
            Assert.Equal(new Complex[,] { { -1, 1 }, { 6, 0 } }, Cells(a * b));
            Assert.Equal(new Complex[,] { { -1, 1 }, { 6, 0 } }, Cells(CSparseMatrix.Multiply(a, b)));
            // a^T is 3x2 and the right operand 2x3, so the result is 3x3.
            Assert.Equal(new Complex[,] { { 0, 1, 0 }, { 6, 0, 0 }, { 0, I, 0 } },
                Cells(CSparseMatrix.Multiply(TransposeMode.Transposed, a, Make(new Complex[,] { { 0, 1, 0 }, { 3, 0, 0 } }))));
            CMatrix dense = Cells(b);
            Assert.True(a * dense == new Complex[,] { { -1, 1 }, { 6, 0 } });
            Assert.True(CSparseMatrix.Multiply(a, dense) == new Complex[,] { { -1, 1 }, { 6, 0 } });
            CVector x = new Complex[] { 1, 1, 1 };
            Assert.Equal(new Complex[] { 1 + I, 2 }, (Complex[])(a * x));
            Assert.Equal(new Complex[] { 1 + I, 2 }, (Complex[])CSparseMatrix.Multiply(a, x));
            CVector y = new Complex[] { 1, I };
            Assert.Equal(new Complex[] { 1, 2 * I, I }, (Complex[])(y * a));
            Assert.Equal(new Complex[] { 1, 2 * I, I }, (Complex[])CSparseMatrix.Multiply(y, a));
            CMatrix c = new Complex[,] { { 1, 1 }, { 1, 1 } };
            // c becomes 2·(a·dense) + i·c: 2·[-1 1; 6 0] plus i in every cell.
            CSparseMatrix.Multiply(2, TransposeMode.NotTransposed, a, dense, I, c);
            Assert.True(c == new Complex[,] { { -2 + I, 2 + I }, { 12 + I, I } });
            Assert.Throws<SizeMismatchException>(() => a * a);
            // a is 2x3, so a 2x2 right operand does not fit.
            Assert.Throws<SizeMismatchException>(() => a * new CMatrix(2, 2));
            Assert.Throws<SizeMismatchException>(() => a * y);
            Assert.Throws<SizeMismatchException>(() => x * a);
        }

        [Fact]
        public void EqualityWithinATolerance()
        {
            var a = Make(new Complex[,] { { 1, 0 }, { 0, I } });
            var b = Make(new Complex[,] { { 1, 1e-12 }, { 0, I } });
            var c = Make(new Complex[,] { { 1, 0 }, { 1e-3, I } });
            Assert.True(a == b);
            // Checked both ways because b holds an entry that a lacks.
            Assert.True(b == a);
            Assert.True(a.IsEqual(b));
            Assert.False(a.IsEqual(b, 1e-13));
            Assert.True(a.IsEqual(c, 1e-2));
            Assert.True(a != c);
            Assert.True(a.Equals(b));
            Assert.False(a.Equals(null));
            Assert.False(a.Equals(1));
        }

        [Fact]
        public void RemoveZerosDropsSmallEntriesAndShrinks()
        {
            // The default threshold drops 1e-20 but keeps 1e-5, and capacity shrinks from 10 to
            // the 3 entries left.
            var a = new CSparseMatrix(3, 3, 10);
            a[0, 0] = 1e-20;
            a[1, 1] = 1e-5;
            a[1, 2] = 2;
            a[2, 0] = 3;
            a.RemoveZeros();
            Assert.Equal(3, a.Capacity);
            // With false, 1e-5 is dropped but capacity stays 3, so the next entry fits without
            // growing.
            a.RemoveZeros(1e-3, false);
            Assert.Equal(3, a.Capacity);
            a[0, 1] = 4;
            Assert.Equal(new Complex[,] { { 0, 4, 0 }, { 0, 0, 2 }, { 3, 0, 0 } }, Cells(a));
            // |2| ≤ 2.5 is dropped, and capacity shrinks to the 2 entries left.
            a.RemoveZeros(2.5);
            Assert.Equal(new Complex[,] { { 0, 4, 0 }, { 0, 0, 0 }, { 3, 0, 0 } }, Cells(a));
            Assert.Equal(2, a.Capacity);
        }

        [Fact]
        public void FillRandomHonoursDensityAndBounds()
        {
            var a = new CSparseMatrix(40, 50);
            a.FillRandom(0.1, -1, 1);
            int count = 0;
            foreach (Complex value in Cells(a))
            {
                if (value == Complex.Zero)
                    continue;
                count++;
                Assert.InRange(value.Real, -1, 1);
                Assert.InRange(value.Imaginary, -1, 1);
            }
            // A density of 0.1 over 2000 cells gives about 200 entries; the range allows for
            // random spread.
            Assert.InRange(count, 120, 280);
            var empty = new CSparseMatrix(5, 5);
            empty.FillRandom(0);
            Assert.True(empty == new CSparseMatrix(5, 5));
            var h = new CSparseMatrix(6, true);
            // A Hermitian matrix equals its conjugate transpose, so its diagonal must be real.
            h.FillRandom(1, 1, 2, 5);
            for (int i = 0; i < 6; i++)
                Assert.Equal(0, h[i, i].Imaginary);
        }

        [Fact]
        public void ToStringOverloads()
        {
            var a = Make(new Complex[,] { { 1, 0 }, { 0, -I } });
            var inv = CultureInfo.InvariantCulture;
            Assert.Equal("| ( 1.0, 0.0i) ( 0.0, 0.0i)|\n| ( 0.0, 0.0i) ( 0.0,-1.0i)|\n", a.ToString(inv, "F1"));
            // The arguments after the format are the cell separator, row start, separator between
            // rows and final end.
            Assert.Equal("[( 1, 0i);( 0, 0i)/[( 0, 0i);( 0,-1i)]", a.ToString(inv, "F0", ";", "[", "/", "]"));
            string text = a.ToString();
            Assert.Equal(a.ToString("F3"), text);
            Assert.Equal(a.ToString("F3", " "), text);
            Assert.Equal(a.ToString("F3", " ", "| ", " |\n", " |\n"), text);
        }

        [Fact]
        public void CloneSerializationAndDispose()
        {
            var a = Make(new Complex[,] { { 1, 0, 2 }, { 0, I, 0 } });
            var clone = a.Clone();
            // The clone has its own storage; writing to it leaves a unchanged.
            clone[1, 0] = 5;
            Assert.Equal(Complex.Zero, a[1, 0]);
            Assert.Equal(a.Capacity, ((CSparseMatrix)((ICloneable)a).Clone()).Capacity);
            var back = CMatrixTests.RoundTrip(a);
            Assert.Equal(Cells(a), Cells(back));
            Assert.Equal(a.GrowFactor, back.GrowFactor);
            long before = Licensed.SettledMemory();
            back.Dispose();
            back.Dispose();
            // Only a decrease is checked, since the sparse storage size depends on capacity.
            Assert.True(NmlConfiguration.TotalMemory < before);
        }
    }
}
