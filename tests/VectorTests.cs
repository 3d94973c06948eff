using System;
using System.Globalization;
using System.Numerics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace Zenvatra.MatrixLibrary.Tests
{
    public class VectorTests
    {
        public VectorTests()
        {
            Licensed.Begin();
        }

        [Fact]
        public void ConvertsFromAndToArrays()
        {
            double[] values = { 1, -2, 3.5 };
            Vector x = values;
            values[0] = 9;
            Assert.Equal(new double[] { 1, -2, 3.5 }, (double[])x);
            Assert.Equal(3, x.Length);
        }

        [Fact]
        public void ArithmeticWithScalarsAndVectors()
        {
            Vector x = new double[] { 1, 2, 4 };
            Vector y = new double[] { 2, 4, 8 };
            Assert.Equal(new double[] { 3, 6, 12 }, (x + y).ToArray());
            Assert.Equal(new double[] { 3, 6, 12 }, Vector.Add(x, y).ToArray());
            Assert.Equal(new double[] { 1, 2, 4 }, x.ToArray());
            Assert.Equal(new double[] { 2, 3, 5 }, Vector.Add(x, 1).ToArray());
            Assert.Equal(new double[] { 9, 8, 6 }, Vector.Subtract(10, x).ToArray());
            Assert.Equal(new double[] { 0, 1, 3 }, Vector.Subtract(x, 1).ToArray());
            Assert.Equal(new double[] { -1, -2, -4 }, Vector.Subtract(x, y).ToArray());
            Assert.Equal(new double[] { 3, 6, 12 }, Vector.Multiply(x, 3).ToArray());
            Assert.Equal(new double[] { 2, 8, 32 }, Vector.Multiply(x, y).ToArray());
            Assert.Equal(new double[] { 8, 4, 2 }, Vector.Divide(8, x).ToArray());
            Assert.Equal(new double[] { 0.5, 1, 2 }, Vector.Divide(x, 2).ToArray());
            Assert.Equal(new double[] { 0.5, 0.5, 0.5 }, Vector.Divide(x, y).ToArray());
            Vector.Add(-2, x, y);
            Assert.Equal(new double[] { 0, 0, 0 }, y.ToArray());
        }

        [Fact]
        public void VectorsOfOtherLengthsDoNotMix()
        {
            Vector x = new double[] { 1, 2, 3 };
            Vector y = new double[] { 1, 2 };
            Assert.Throws<SizeMismatchException>(() => x + y);
            Assert.Throws<SizeMismatchException>(() => x - y);
            Assert.Throws<SizeMismatchException>(() => x * y);
            Assert.Throws<SizeMismatchException>(() => x / y);
            Assert.Throws<SizeMismatchException>(() => Vector.DotProduct(x, y));
        }

        [Fact]
        public void EqualityComparesLengthAndValues()
        {
            Vector x = new double[] { 1, 2 };
            Assert.True(x == new Vector(new double[] { 1, 2 }));
            Assert.True(x != new Vector(new double[] { 1, 3 }));
            Assert.True(x != new Vector(new double[] { 1, 2, 0 }));
            Assert.True(x.Equals(new Vector(new double[] { 1, 2 })));
            Assert.False(x.Equals(null));
            Assert.False(x.Equals("1 2"));
            Assert.False(x == null);
        }

        [Fact]
        public void NormsAndDotProduct()
        {
            Vector x = new double[] { 3, -4 };
            Assert.Equal(5, x.Norm(), 12);
            Assert.Equal(7, x.AbsSum(), 12);
            Assert.Equal(-5, x.DotProduct(new double[] { 1, 2 }), 12);
        }

        [Fact]
        public void SettingLengthKeepsTheLeadingValues()
        {
            Vector x = new double[] { 1, 2, 3 };
            x.Length = 5;
            Assert.Equal(new double[] { 1, 2, 3, 0, 0 }, x.ToArray());
            x.Length = 2;
            Assert.Equal(new double[] { 1, 2 }, x.ToArray());
        }

        [Fact]
        public void CloneAndToMatrixOwnTheirMemory()
        {
            Vector x = new double[] { 1, 2 };
            Vector copy = x.Clone();
            Matrix column = x.ToMatrix();
            Matrix converted = x;
            Assert.NotEqual(x.DataPtr, copy.DataPtr);
            x.Dispose();
            Assert.Equal(new double[] { 1, 2 }, copy.ToArray());
            Assert.True(column.ToCMatrix() == new Complex[,] { { 1 }, { 2 } });
            Assert.True(converted.ToCMatrix() == new Complex[,] { { 1 }, { 2 } });
        }

        [Fact]
        public void EveryToStringOverloadEndsInTheFullOne()
        {
            Vector x = new double[] { 1, -22.5 };
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("|   1.000 -22.500 |\n", x.ToString());
                Assert.Equal("|   1.0 -22.5 |\n", x.ToString("F1"));
                Assert.Equal("|   1.0;-22.5 |\n", x.ToString("F1", ";"));
                Assert.Equal("[  1,-23]\r\n", x.ToString("F0", ",", "[", "]", "\r\n"));
                Assert.Equal("|   1,0 -22,5 |\n", x.ToString(new CultureInfo("de-DE"), "F1"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FillRandomStaysWithinItsBounds()
        {
            Vector x = new Vector(200);
            x.FillRandom(-2, 3);
            foreach (double value in x.ToArray())
                Assert.InRange(value, -2, 3);
            x.FillRandom();
            foreach (double value in x.ToArray())
                Assert.InRange(value, 0, 10);
            Vector y = new Vector(5), z = new Vector(5);
            y.FillRandom(0, 1, 42);
            z.FillRandom(0, 1, 42);
            Assert.True(y == z);
        }

        [Fact]
        public void SurvivesABinaryFormatterRoundTrip()
        {
            Vector x = new double[] { 1.5, -2 };
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, x);
                stream.Position = 0;
                Vector back = (Vector)formatter.Deserialize(stream);
                Assert.True(back == x);
                Assert.NotEqual(x.DataPtr, back.DataPtr);
            }
        }

        [Fact]
        public void DisposeFreesTheNativeMemoryOnce()
        {
            long before = Licensed.SettledMemory();
            Vector x = new Vector(1000);
            Assert.Equal(before + 8000, NmlConfiguration.TotalMemory);
            x.Dispose();
            x.Dispose();
            Assert.Equal(IntPtr.Zero, x.DataPtr);
            Assert.Equal(before, NmlConfiguration.TotalMemory);
        }
    }
}
