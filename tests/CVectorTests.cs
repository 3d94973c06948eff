using System;
using System.Globalization;
using System.Numerics;
using Xunit;

namespace Zenvatra.MatrixLibrary.Tests
{
    public class CVectorTests
    {
        public CVectorTests()
        {
            Licensed.Begin();
        }

        private static readonly Complex I = Complex.ImaginaryOne;

        [Fact]
        public void ConvertsFromAndToComplexArrays()
        {
            var values = new Complex[] { 1, I, 2 - I };
            CVector x = values;
            values[0] = 7;
            Assert.Equal(new Complex[] { 1, I, 2 - I }, (Complex[])x);
            Assert.Equal(3, x.Length);
            Assert.Throws<InvalidSizeException>(() => (CVector)new Complex[0]);
        }

        [Fact]
        public void ArithmeticWithScalarsAndVectors()
        {
            CVector x = new Complex[] { 1, I };
            CVector y = new Complex[] { 2, 2 * I };
            Assert.Equal(new Complex[] { 1 + I, 2 * I }, (Complex[])CVector.Add(x, I));
            Assert.Equal(new Complex[] { 3, 3 * I }, (Complex[])CVector.Add(x, y));
            Assert.Equal(new Complex[] { I - 1, 0 }, (Complex[])CVector.Subtract(I, x));
            Assert.Equal(new Complex[] { 0, I - 1 }, (Complex[])CVector.Subtract(x, 1));
            Assert.Equal(new Complex[] { -1, -I }, (Complex[])CVector.Subtract(x, y));
            Assert.Equal(new Complex[] { I, -1 }, (Complex[])CVector.Multiply(x, I));
            Assert.Equal(new Complex[] { 2, -2 }, (Complex[])CVector.Multiply(x, y));
            Assert.Equal(new Complex[] { 2, -2 * I }, (Complex[])CVector.Divide(2, x));
            Assert.Equal(new Complex[] { -I, 1 }, (Complex[])CVector.Divide(x, I));
            Assert.Equal(new Complex[] { 0.5, 0.5 }, (Complex[])CVector.Divide(x, y));
            CVector z = new Complex[] { 1, 2, 3 };
            Assert.Throws<SizeMismatchException>(() => x + z);
            Assert.Throws<SizeMismatchException>(() => x - z);
            Assert.Throws<SizeMismatchException>(() => x * z);
            Assert.Throws<SizeMismatchException>(() => x / z);
            Assert.Throws<SizeMismatchException>(() => CVector.DotProduct(x, z));
        }

        [Fact]
        public void EqualityDotProductAndNorms()
        {
            CVector x = new Complex[] { 3 + 4 * I, I };
            Assert.True(x == new CVector(new Complex[] { 3 + 4 * I, I }));
            Assert.True(x != new CVector(new Complex[] { 3 + 4 * I, -I }));
            Assert.True(x != new CVector(new Complex[] { 3 + 4 * I }));
            Assert.True(x.Equals(new CVector(new Complex[] { 3 + 4 * I, I })));
            Assert.False(x.Equals(null));
            Assert.False(x.Equals(1));
            Assert.False(x == null);
            Assert.Equal((3 + 4 * I) * 2 + I * I, x.DotProduct(new Complex[] { 2, I }));
            Assert.Equal(Math.Sqrt(26), x.Norm(), 12);
            Assert.Equal(8, x.AbsSum(), 12);
        }

        [Fact]
        public void LengthRealToCMatrixAndClone()
        {
            CVector x = new Complex[] { 1 + I, 2 };
            x.Length = 3;
            Assert.Equal(new Complex[] { 1 + I, 2, 0 }, (Complex[])x);
            x.Length = 1;
            Assert.Equal(new Complex[] { 1 + I }, (Complex[])x);
            x.Length = 2;
            Assert.Equal(new double[] { 1, 0 }, x.Real().ToArray());
            Assert.True(x.ToCMatrix() == new Complex[,] { { 1 + I }, { 0 } });
            CVector clone = x.Clone();
            Assert.NotEqual(x.DataPtr, clone.DataPtr);
            x.Dispose();
            x.Dispose();
            Assert.Equal(IntPtr.Zero, x.DataPtr);
            Assert.Equal(new Complex[] { 1 + I, 0 }, (Complex[])clone);
        }

        [Fact]
        public void ToStringFillRandomAndSerialization()
        {
            CVector x = new Complex[] { 1, -I };
            Assert.Equal("| ( 1.0, 0.0i) ( 0.0,-1.0i) |\n", x.ToString(CultureInfo.InvariantCulture, "F1"));
            Assert.Equal("[( 1, 0i);( 0,-1i)]!", x.ToString(CultureInfo.InvariantCulture, "F0", ";", "[", "]", "!"));
            string text = x.ToString();
            Assert.StartsWith("| (", text);
            Assert.Equal(x.ToString("F3"), text);
            Assert.Equal(x.ToString("F3", " "), text);
            Assert.Equal(x.ToString("F3", " ", "| ", " |", "\n"), text);
            CVector r = new CVector(50);
            r.FillRandom(-1, 1);
            foreach (Complex value in (Complex[])r)
            {
                Assert.InRange(value.Real, -1, 1);
                Assert.InRange(value.Imaginary, -1, 1);
            }
            r.FillRandom();
            Assert.True(CMatrixTests.RoundTrip(r) == r);
        }
    }
}
