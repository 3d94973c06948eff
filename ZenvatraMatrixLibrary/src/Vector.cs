/*
 * Keeps a natively allocated block of doubles together with its length and offers element-wise
 * arithmetic, BLAS copy, add, dot product and norms, text output, random filling and
 * serialization. Most constructors allocate and copy, but the pointer-only constructor takes over
 * the caller's buffer as it is. Sizes are checked against NmlConfiguration.MaxSize before
 * allocating, and binary operations throw SizeMismatchException through CheckSizes when lengths
 * differ. The element-wise operators go through the two Map helpers, which write into a new vector
 * and leave the operands unchanged. Resize and Dispose free the current buffer, so any pointer
 * taken earlier stops being valid.
 */
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Xml.Serialization;

namespace Zenvatra.MatrixLibrary
{
    [Serializable]
    public partial class Vector : ICloneable, ISerializable, IDisposable
    {
        /// <summary>
        /// Element count; every loop and BLAS call uses it as the length, so it must always match
        /// the buffer Data points to.
        /// </summary>
        [NonSerialized]
        private int mCells;

        /// <summary>
        /// Set by DisposeNativeMemory; both free paths check it, so the buffer is freed at most
        /// once through them.
        /// </summary>
        [NonSerialized]
        private bool _disposed;

        /// <summary>
        /// Native buffer owned by this vector. It is not serialized as such; GetObjectData writes
        /// its contents as a managed array instead.
        /// </summary>
        [NonSerialized]
        internal unsafe double* Data;

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Copies the managed array into a new native buffer of the same length; a length above
        /// MaxSize throws before anything is allocated.
        /// </summary>
        public unsafe Vector(double[] array)
        {
            this.mCells = array.Length;
            int num = this.mCells;
            if (num > NmlConfiguration.MaxSize)
            {
                throw new InvalidSizeException();
            }
            this.Data = NativeMath._malloc_double((ulong)num);
            Marshal.Copy(array, 0, new IntPtr(this.Data), this.mCells);
        }

        /// <summary>
        /// Takes data as its own buffer without copying, so this vector frees it on Dispose and the
        /// caller must not free it separately.
        /// </summary>
        internal unsafe Vector(double* data, int size)
        {
            this.mCells = size;
            this.Data = data;
        }

        /// <summary>
        /// Gathers size values, reading every step-th element of data, into a new contiguous
        /// buffer; with step 3 it copies data[0], data[3], data[6] and so on.
        /// </summary>
        internal unsafe Vector(double* data, int size, int step)
        {
            this.mCells = size;
            this.Data = NativeMath._malloc_double((ulong)size);
            NativeMath.cblas_dcopy(this.mCells, data, step, this.Data, 1);
        }

        /// <summary>
        /// Frees the buffer if that has not happened yet, then marks the vector disposed, so a
        /// second call frees nothing.
        /// </summary>
        private unsafe void DisposeNativeMemory()
        {
            if (!this._disposed)
            {
                NativeMath._free_mem_int(this.Data);
                this.Data = null;
            }
            this._disposed = true;
        }

        /// <summary>
        /// Frees without setting _disposed; only the non-disposing path of Dispose(bool) uses it.
        /// </summary>
        private unsafe void FreeNativeMemory()
        {
            if (!this._disposed)
            {
                NativeMath._free_mem_int(this.Data);
                this.Data = null;
            }
        }

        /// <summary>
        /// The address stays valid only until Resize or Dispose, since both free the buffer it
        /// points to.
        /// </summary>
        [XmlIgnore]
        public unsafe IntPtr DataPtr
        {
            get
            {
                return new IntPtr(this.Data);
            }
        }

        /// <summary>
        /// Setting a different value reallocates through Resize; setting the current length does
        /// nothing.
        /// </summary>
        [XmlIgnore]
        public int Length
        {
            get
            {
                return this.mCells;
            }
            set
            {
                if (value != this.mCells)
                {
                    this.Resize(value);
                }
            }
        }

        /// <summary>
        /// Copies y and then adds x into the copy with axpy and alpha 1, so neither operand
        /// changes; mismatched lengths throw from CheckSizes after the copy is made.
        /// </summary>
        public static Vector operator +(Vector x, Vector y)
        {
            Vector result = new Vector(y);
            Vector.Add(1, x, result);
            return result;
        }

        /// <summary>
        /// Both conversions copy the data, so the array and the vector are independent afterwards.
        /// </summary>
        public static implicit operator Vector(double[] array)
        {
            return new Vector(array);
        }

        public static implicit operator double[] (Vector vector)
        {
            return vector.ToArray();
        }

        public static unsafe implicit operator Matrix(Vector vector)
        {
            return new Matrix(vector.Data, vector.mCells, 1);
        }

        /// <summary>
        /// Built on ==, so null handling and element comparison are the same.
        /// </summary>
        public static bool operator !=(Vector x, Vector y)
        {
            return !(x == y);
        }

        public static Vector Add(Vector x, double alpha)
        {
            return x + alpha;
        }

        public static Vector Add(Vector x, Vector y)
        {
            Vector result = new Vector(y);
            Vector.Add(1, x, result);
            return result;
        }

        public static Vector Subtract(double alpha, Vector x)
        {
            return alpha - x;
        }

        public static Vector Subtract(Vector x, double alpha)
        {
            return x - alpha;
        }

        public static Vector Subtract(Vector x, Vector y)
        {
            return x - y;
        }

        public static Vector Multiply(Vector x, double alpha)
        {
            return x * alpha;
        }

        public static Vector Multiply(Vector x, Vector y)
        {
            return x * y;
        }

        public static Vector Divide(double alpha, Vector x)
        {
            return alpha / x;
        }

        public static Vector Divide(Vector x, double alpha)
        {
            return x / alpha;
        }

        public static Vector Divide(Vector x, Vector y)
        {
            return x / y;
        }

        /// <summary>
        /// A null or non-Vector argument gives false; otherwise the element-wise == decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            Vector vector = obj as Vector;
            return vector != null && this == vector;
        }

        public double DotProduct(Vector vector)
        {
            return Vector.DotProduct(this, vector);
        }

        /// <summary>
        /// Euclidean length from BLAS dnrm2: for [3, -4] it returns 5.
        /// </summary>
        public unsafe double Norm()
        {
            return NativeMath.cblas_dnrm2(this.mCells, this.Data, 1);
        }

        /// <summary>
        /// Sum of absolute values from BLAS dasum: for [3, -4] it returns 7.
        /// </summary>
        public unsafe double AbsSum()
        {
            return NativeMath.cblas_dasum(this.mCells, this.Data, 1);
        }

        /// <summary>
        /// Copies into a new managed array, so later changes to the vector do not show in it.
        /// </summary>
        public unsafe double[] ToArray()
        {
            double[] result = new double[this.mCells];
            Marshal.Copy(new IntPtr(this.Data), result, 0, this.mCells);
            return result;
        }

        public unsafe Matrix ToMatrix()
        {
            return new Matrix(this.Data, this.mCells, 1);
        }

        /// <summary>
        /// Copies through the strided constructor with step 1 into a new buffer, so the clone can
        /// be changed or disposed on its own.
        /// </summary>
        public virtual unsafe Vector Clone()
        {
            return new Vector(this.Data, this.mCells, 1);
        }

        /// <summary>
        /// Defaults: current culture, three decimals, a space separator, "| " and " |" borders and
        /// a newline.
        /// </summary>
        public override string ToString()
        {
            return this.ToString(CultureInfo.CurrentCulture, "F3", " ", "| ", " |", "\n");
        }

        public string ToString(string format)
        {
            return this.ToString(CultureInfo.CurrentCulture, format, " ", "| ", " |", "\n");
        }

        public string ToString(string format, string separator)
        {
            return this.ToString(CultureInfo.CurrentCulture, format, separator, "| ", " |", "\n");
        }

        public string ToString(string format, string separator, string leftBorder, string rightBorder, string endVector)
        {
            return this.ToString(CultureInfo.CurrentCulture, format, separator, leftBorder, rightBorder, endVector);
        }

        public string ToString(IFormatProvider provider, string format)
        {
            return this.ToString(provider, format, " ", "| ", " |", "\n");
        }

        /// <summary>
        /// Uses the range 0 to 10 and seed 0.
        /// </summary>
        public void FillRandom()
        {
            this.FillRandom(0, 10, 0);
        }

        public void FillRandom(double lowerBound, double upperBound)
        {
            this.FillRandom(lowerBound, upperBound, 0);
        }

        /// <summary>
        /// Allocates a vector of the given length with every element zero.
        /// </summary>
        public unsafe Vector(int length)
        {
            // Checked before allocation, so an oversized request leaves nothing allocated.
            if (length > NmlConfiguration.MaxSize)
            {
                throw new InvalidSizeException();
            }
            this.mCells = length;
            this.Data = NativeMath._malloc_double((ulong)length);
        }

        /// <summary>
        /// Copies the vector into a buffer of its own.
        /// </summary>
        public unsafe Vector(Vector vector) : this(vector.mCells)
        {
            // The chained constructor has already allocated mCells elements, so dcopy only fills
            // them.
            NativeMath.cblas_dcopy(this.mCells, vector.Data, 1, this.Data, 1);
        }

        /// <summary>
        /// Deserializes through the array constructor, so the size check applies here as well.
        /// </summary>
        protected Vector(SerializationInfo info, StreamingContext context)
            : this((double[])info.GetValue("data", typeof(double[])))
        {
        }

        /// <summary>
        /// Stores the values as a managed array under the key "data", the key the deserializing
        /// constructor reads.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("data", this.ToArray());
        }

        /// <summary>
        /// Moves the vector into a new buffer of the given length; the leading values are kept and
        /// new elements are zero.
        /// </summary>
        private unsafe void Resize(int length)
        {
            if (length > NmlConfiguration.MaxSize)
            {
                throw new InvalidSizeException();
            }
            double* data = NativeMath._malloc_double((ulong)length);
            // Copies min(length, mCells) values: shrinking from 5 to 3 keeps the first three, and
            // growing from 3 to 5 copies three.
            NativeMath.cblas_dcopy(Math.Min(length, this.mCells), this.Data, 1, data, 1);
            // The old buffer is freed only after the copy, and Data and mCells are then switched
            // together.
            NativeMath._free_mem_int(this.Data);
            this.Data = data;
            this.mCells = length;
        }

        /// <summary>
        /// y = alpha * x + y.
        /// </summary>
        public static unsafe void Add(double alpha, Vector x, Vector y)
        {
            // Lengths are checked first; y is overwritten in place with the sum.
            CheckSizes(x, y);
            NativeMath.cblas_daxpy(x.mCells, alpha, x.Data, 1, y.Data, 1);
        }

        private static void CheckSizes(Vector x, Vector y)
        {
            // A null argument fails here on the field access with a NullReferenceException before
            // any size comparison.
            if (x.mCells != y.mCells)
            {
                throw new SizeMismatchException("Vectors are not the same dimension.");
            }
        }

        private static unsafe Vector Map(Vector x, DoubleFunction1Dbl function)
        {
            // The result has its own buffer of the same length; x is only read.
            Vector result = new Vector(x.mCells);
            for (int i = 0; i < x.mCells; i++)
            {
                result.Data[i] = function(x.Data[i]);
            }
            return result;
        }

        private static unsafe Vector Map(Vector x, Vector y, DoubleFunction2Dbl function)
        {
            // Sizes are checked before allocating, so a mismatch allocates nothing.
            CheckSizes(x, y);
            Vector result = new Vector(x.mCells);
            for (int i = 0; i < x.mCells; i++)
            {
                result.Data[i] = function(x.Data[i], y.Data[i]);
            }
            return result;
        }

        public static Vector operator +(Vector x, double alpha)
        {
            return Map(x, value => value + alpha);
        }

        /// <summary>
        /// Subtracts each element from alpha: 10 - [1, 4] gives [9, 6].
        /// </summary>
        public static Vector operator -(double alpha, Vector x)
        {
            return Map(x, value => alpha - value);
        }

        public static Vector operator -(Vector x, double alpha)
        {
            return Map(x, value => value - alpha);
        }

        public static Vector operator -(Vector x, Vector y)
        {
            return Map(x, y, (a, b) => a - b);
        }

        public static Vector operator *(Vector x, double alpha)
        {
            return Map(x, value => value * alpha);
        }

        /// <summary>
        /// Element-wise product, not a dot product: [2, 3] * [4, 5] gives [8, 15].
        /// </summary>
        public static Vector operator *(Vector x, Vector y)
        {
            return Map(x, y, (a, b) => a * b);
        }

        /// <summary>
        /// Divides alpha by each element; a zero element gives an infinity, or NaN when alpha is
        /// also zero, not an exception.
        /// </summary>
        public static Vector operator /(double alpha, Vector x)
        {
            return Map(x, value => alpha / value);
        }

        public static Vector operator /(Vector x, double alpha)
        {
            return Map(x, value => value / alpha);
        }

        public static Vector operator /(Vector x, Vector y)
        {
            return Map(x, y, (a, b) => a / b);
        }

        /// <summary>
        /// Equal when both are null, or both have the same length and the same values.
        /// </summary>
        public static unsafe bool operator ==(Vector x, Vector y)
        {
            // The same reference, including both null, is equal without reading data; this also
            // makes a vector holding NaN equal to itself, which the element loop would reject.
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            // Exactly one null, or different lengths, means unequal.
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null) || x.mCells != y.mCells)
            {
                return false;
            }
            for (int i = 0; i < x.mCells; i++)
            {
                // Exact comparison with no tolerance, so 0.1 + 0.2 and 0.3 count as different.
                if (x.Data[i] != y.Data[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Equal vectors always have equal lengths, so returning the length keeps the hash
        /// contract; every vector of one length shares a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return this.mCells;
        }

        public static unsafe double DotProduct(Vector x, Vector y)
        {
            CheckSizes(x, y);
            // For [1, 2] and [3, 4] this returns 1*3 + 2*4 = 11.
            return NativeMath.cblas_ddot(x.mCells, x.Data, 1, y.Data, 1);
        }

        /// <summary>
        /// Writes the vector on one line: every element in the given format, padded to the width of
        /// the widest.
        /// </summary>
        public unsafe string ToString(IFormatProvider provider, string format, string separator, string leftBorder, string rightBorder, string endVector)
        {
            string[] cells = new string[this.mCells];
            int width = 0;
            // The first pass formats each element and records the widest text.
            for (int i = 0; i < this.mCells; i++)
            {
                cells[i] = this.Data[i].ToString(format, provider);
                width = Math.Max(width, cells[i].Length);
            }
            // The second pass right-aligns: with format F3 in a culture using a dot, 1.5 and
            // -12.25 become "  1.500" and "-12.250", giving "|   1.500 -12.250 |" plus the line
            // end.
            for (int i = 0; i < cells.Length; i++)
            {
                cells[i] = cells[i].PadLeft(width);
            }
            return leftBorder + string.Join(separator, cells) + rightBorder + endVector;
        }

        /// <summary>
        /// Fills the vector with uniform random numbers from lowerBound up to upperBound. A seed of
        /// 0 draws from the library's shared generator; any other seed starts a generator of its
        /// own.
        /// </summary>
        public unsafe void FillRandom(double lowerBound, double upperBound, int seed)
        {
            Random random = RandomServer.GetRandom(seed);
            for (int i = 0; i < this.mCells; i++)
            {
                // NextDouble lies in [0, 1), so it is scaled onto the bounds: with bounds 0 and
                // 10, a draw of 0.25 gives 2.5.
                this.Data[i] = lowerBound + (upperBound - lowerBound) * random.NextDouble();
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // The disposing path frees and marks the vector disposed; the other path only frees,
            // behind the same _disposed check.
            if (disposing)
            {
                this.DisposeNativeMemory();
            }
            else
            {
                this.FreeNativeMemory();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
