using System;
using System.Numerics;
using SIO = System.IO;
using System.Security;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Xml.Serialization;

namespace Zenvatra.MatrixLibrary {
[Serializable()]
public partial class CMatrix :  ICloneable, ISerializable, IDisposable
{
    /// <summary>
    /// Shape fields are excluded from default serialization; the ISerializable implementation
    /// handles them.
    /// </summary>
    [NonSerialized()]
    internal int mCols;
    [NonSerialized()]
    internal int mRows;
    /// <summary>
    /// Number of elements, used as the copy length when whole-matrix data goes to BLAS calls.
    /// </summary>
    [NonSerialized()]
    internal int mCells;
    #region Protected Members

    /// <summary>
    /// Native element storage owned by this instance and freed by Dispose. Marked non-serialized
    /// because a raw pointer has no meaning in another process.
    /// </summary>
    [NonSerialized()]
    internal unsafe _NML_Complex* nativeData;
    [NonSerialized()]
    internal bool _disposed = false;
    /// <summary>
    /// Routed through the virtual Clone, so the ICloneable call returns the derived type's copy.
    /// </summary>
    internal virtual object CloneableClone()
    {
        return this.Clone();
    }

    #endregion
    #region Public Members

    #region ICloneable Members

    object ICloneable.Clone()
    {
        return CloneableClone();
    }
    #endregion

    /// <summary>
    /// Releases all unmanaged resources and dispose managed matrix objects.
    /// </summary>
    private unsafe void CMatrixDispose()
    {
        // The flag keeps the native block from being freed twice.
        if (!_disposed)
        {
	    // The pointer is nulled after freeing, so DataPtr then reports zero instead of a released
	    // address.
	    NativeMath._free_mem_int(nativeData); nativeData = null;
        }
        _disposed = true;
    }

    /// <summary>
    /// Releases just the unmanaged resources used by the current <see cref="CMatrix"/>.
    /// </summary>
    private unsafe void DisposeNotManaged()
    {
        // Frees native memory without setting the disposed flag.
        if (!_disposed)
        {
	    NativeMath._free_mem_int(nativeData);   nativeData = null; 
        }
    }

    /// <summary>
    /// Returns the sum of two matrices, <paramref name="A"/> and <paramref name="B"/>.
    /// </summary>
    public static CMatrix Add(CMatrix A, CMatrix B)
    {
        return A + B;
    }

    /// <summary>
    /// Returns the matrix <paramref name="B"/> unchanged (unary plus).
    /// </summary>
    public static CMatrix operator +(CMatrix B)
    {
        // Returns the same instance, not a copy. Disposing the result also disposes B. Plus
        // returns a new matrix instead.
        return B;
    }

    /// <summary>
    /// Performs complex matrix multiplication.
    /// </summary>
    /// <param name="A">The left matrix to multiplicate.</param>
    /// <param name="B">The right matrix to multiplicate.</param>
    /// <returns>
    /// <para>The matrix resulting from multiplication of matrices <paramref name="A"/> and
    /// <paramref name="B"/>.</para>
    /// </returns>
    /// <exception cref="SizeMismatchException">Size of the matrices do not match.</exception>
    public static CMatrix operator *(CMatrix A, CMatrix B)
    {
        // The result is shaped A.Rows by B.Cols. The inner dimensions are checked by Multiply.
        CMatrix z = new CMatrix(A.mRows, B.mCols);
        // Uses alpha one and beta zero, so z = A*B and the uninitialised contents of z are not
        // read into the result.
        Multiply( Complex.One, TransposeMode.NotTransposed, A, TransposeMode.NotTransposed,
                        B, Complex.Zero, z);
        return z;
    }

    /// <summary>
    /// Performs complex matrix multiplication.
    /// </summary>
    /// <param name="A">The complex matrix to multiplicate.</param>
    /// <param name="B">The real matrix to multiplicate.</param>
    /// <returns></returns>
    public static CMatrix operator *(CMatrix A, Matrix B)
    {
        // Converts the real matrix to complex first, so the product runs through the complex
        // multiply; the complex copy is disposed once the product is made.
        using (CMatrix b = B.ToCMatrix())
            return A * b;
    }
    
    /// <summary>
    /// Performs complex matrix multiplication in complex vector by matrix case.
    /// </summary>
    /// <param name="x">The complex vector matrix to multiplicate.</param>
    /// <param name="A">The complex matrix to multiplicate.</param>
    public static CVector operator *(CVector x, CMatrix A)
    {
        // x*A is computed as A transposed times x, which gives a vector of length A.Cols. For a
        // 3x2 A and a length-3 x, the result has length 2.
        CVector z = new CVector(A.mCols);
        // Transposed here means a plain transpose; no conjugation is requested, so this is not
        // x^H*A.
        Multiply( Complex.One, TransposeMode.Transposed, A, x, Complex.Zero, z);
        return z;
    }
    
    /// <summary>
    /// Performs complex matrix multiplication in matrix by complex vector case.
    /// </summary>
    /// <param name="A">The complex matrix to multiplicate.</param>
    /// <param name="x">The complex vector matrix to multiplicate.</param>
    public static CVector operator *(CMatrix A, CVector x)
    {
        // The result length equals A.Rows. x must have A.Cols elements.
        CVector z = new CVector(A.mRows);
        Multiply( Complex.One, TransposeMode.NotTransposed, A, x, Complex.Zero, z);
        return z;
    }

    /// <summary>
    /// Returns a value indicating whether two instances of <see cref="CMatrix"/> are not equal.
    /// </summary>
    public static bool operator !=(CMatrix A, CMatrix B)
    {
        // Defined through ==, so both operators keep the same null and size handling.
        return (!(A == B));
    }

    /// <summary>
    /// Performs an implicit conversion from two dimensional array of <see cref="Complex"/> to
    /// <see cref="CMatrix"/>.
    /// </summary>
    /// <param name="array">The two dimensional array of complex numbers.</param>
    /// <returns>
    /// A matrix that contains the same elements as given in the two dimensional complex array.
    /// </returns>
    /// <exception cref="InvalidSizeException">Two dimensional array is empty or the number
    /// of rows and columns are 0.</exception>
    /// <remarks>This operator works as well as <see cref="CMatrix"/> constructor
    /// with a two dimensional array of complex numbers.</remarks>
    public static implicit operator CMatrix(Complex[,] array)
    {
        // The same checks as the array constructor apply, including the error for an empty array.
        return new CMatrix(array);
    }

    /// <summary>
    /// Performs an implicit conversion of <see cref="CMatrix"/> to two dimensional array of
    /// <see cref="Complex"/>.
    /// </summary>
    /// <param name="matrix">A <see cref="CMatrix"/> which is to be converted.</param>
    /// <returns>
    /// The two dimensional array of <see cref="Complex"/> containing the matrix
    /// elements.
    /// </returns>
    /// <exception cref="OutOfMemoryException">The current process could not allocate
    /// the needed memory to execute the function.</exception>
    /// <remarks>This operator works as well as <see cref="Complex[,]"/> method.</remarks>
    public static implicit operator Complex[,](CMatrix matrix)
    {
        // Produces a new managed array. Later changes to the matrix do not reach it.
        return matrix.ToArray();
    }

    /// <summary>
    /// Performs left matrix division.
    /// </summary>
    /// <param name="A">The numerator matrix.</param>
    /// <param name="B">The denominator matrix.</param>
    /// <returns>
    /// The result of dividing matrices <paramref name="A"/> and <paramref name="B"/>.
    /// </returns>
    /// <exception cref="SizeMismatchException">Matrix <paramref name="A"/> and <paramref name="B"/>
    /// have different size on <see cref="CMatrix.Rows"/> or <see cref="CMatrix.Cols"/>, depending
    /// on divide operation applied.</exception>
    /// <exception cref="ArithmeticException">Internal arithmetic operation causes zero on divide
    /// or other invalid condition to perform the operation.</exception>
    public static CMatrix operator /(CMatrix A, CMatrix B)
    {
        // For matrices, / is right division (see Divide), not element-by-element division.
        return Divide(A, B);
    }

    /// <summary>
    /// Gets a <see cref="Matrix"/> containing the real part of the <see cref="CMatrix"/>
    /// elements as is.
    /// </summary> 
    public unsafe Matrix Real()
    {
        // The result has the same shape as this matrix and holds only real parts.
        Matrix m = new Matrix(this.mRows, this.mCols);
        // Elements are stored as interleaved real and imaginary doubles, so stride 2 from the
        // first double picks every real part. For 3 cells it reads doubles 0, 2 and 4.
        NativeMath.cblas_dcopy(mCells, (double *)nativeData, 2, m.a, 1);
        return m;
    }

    /// <summary>
    /// Calculates the difference of matrix array elements.
    /// </summary>
    /// <param name="A">The complex matrix where to subtract.</param>
    /// <param name="B">The complex matrix to subtract.</param>
    /// <returns>
    /// The result of subtracting each matrix <paramref name="A"/> element by the
    /// corresponding matrix <paramref name="B"/> element.
    /// </returns>
    /// <exception cref="SizeMismatchException">Matrices <paramref name="A"/> and <paramref name="B"/>
    /// have a different number of <see cref="CMatrix.Rows"/>
    /// and <see cref="CMatrix.Cols"/>.</exception>
    public static CMatrix Subtract(CMatrix A, CMatrix B)
    {
        return A - B;
    }

    /// <summary>
    /// Performs complex matrix multiplication.
    /// </summary>
    /// <param name="A">The left matrix to multiplicate.</param>
    /// <param name="B">The right matrix to multiplicate.</param>
    /// <returns>
    /// The matrix resulting from the multiplication of matrices
    /// <paramref name="A"/> and <paramref name="B"/>.
    /// </returns>
    /// <exception cref="SizeMismatchException">Size of the matrices do not match.</exception>
    public static CMatrix Multiply(CMatrix A, Matrix B)
    {
        // B is converted to complex, and the temporary from ToCMatrix is disposed after use.
        CMatrix z = new CMatrix(A.mRows, B.mCols);
        using (CMatrix b = B.ToCMatrix())
            Multiply(Complex.One, TransposeMode.NotTransposed, A,
                TransposeMode.NotTransposed, b, Complex.Zero, z);
        return z;
    }

   /// <summary>
   /// Performs complex matrix multiplication.
   /// </summary>
   /// <param name="A">The left matrix to multiplicate.</param>
   /// <param name="B">The right matrix to multiplicate.</param>
   /// <returns>
   /// The matrix resulting from the multiplication of matrices <paramref name="A"/> and
   /// <paramref name="B"/>.
   /// </returns>
    /// <exception cref="SizeMismatchException">Size of the matrices do not match.</exception>
   public static CMatrix Multiply(CMatrix A, CMatrix B)
   {
       // The result is shaped A.Rows by B.Cols, and beta zero overwrites it completely.
       CMatrix z = new CMatrix(A.mRows, B.mCols);
       Multiply(Complex.One, TransposeMode.NotTransposed, A, TransposeMode.NotTransposed, B,
                               Complex.Zero, z);
       return z;
   }

    /// <summary>
    /// Performs complex matrix multiplication in complex vector by matrix case.
    /// </summary>
    /// <param name="x">The left complex vector matrix to multiplicate.</param>
    /// <param name="A">The right complex matrix to multiplicate.</param>
    public static CVector Multiply(CVector x, CMatrix A)
    {
       // Returns A transposed times x, a vector of length A.Cols.
       CVector z = new CVector(A.mCols);
       Multiply(Complex.One, TransposeMode.Transposed, A, x, Complex.Zero, z);
       return z;
    }
    
    /// <summary>
    /// Performs complex matrix multiplication in matrix by complex vector case.
    /// </summary>
    /// <param name="A">The left complex matrix to multiplicate.</param>
    /// <param name="x">The right complex vector matrix to multiplicate.</param>
    public static CVector Multiply(CMatrix A, CVector x)
    {
       // Returns A times x, a vector of length A.Rows.
       CVector z = new CVector(A.mRows);
       Multiply(Complex.One, TransposeMode.NotTransposed, A, x, Complex.Zero, z);
       return z;
    }

   /// <summary>
   /// Negates a matrix.
   /// </summary>
   /// <param name="A">The matrix to negate.</param>
   /// <returns>The matrix negation of <paramref name="A"/>.</returns>
   public static CMatrix Negate(CMatrix A)
   {
       // Delegates to the unary minus operator.
       return -A;
   }

    /// <summary>
    /// Applies the additive identity <paramref name="A"/> on matrix <paramref name="A"/>.
    /// </summary>
    /// <param name="A">The matrix operand of the unary identity operation.</param>
    /// <returns><paramref name="A"/>.</returns>
    public static CMatrix Plus(CMatrix A)
    {
        // Unlike the unary + operator, this returns a new matrix. The caller owns it and must
        // dispose it separately.
        return new CMatrix(A); 
    }

   /// <summary>
   /// Performs complex left matrix division.
   /// </summary>
   /// <param name="A">The numerator matrix.</param>
   /// <param name="B">The denominator matrix.</param>
   /// <returns>
   /// The result of dividing matrices <paramref name="A"/> and <paramref name="B"/>.
   /// </returns>
   /// <exception cref="SizeMismatchException">Matrix <paramref name="A"/> and <paramref name="B"/>
   /// have different size on <see cref="CMatrix.Rows"/> or <see cref="CMatrix.Cols"/>, depending
   /// on divide operation applied.</exception>
   /// <exception cref="ArithmeticException">Internal arithmetic operation causes zero on divide
   /// or other invalid condition to perform the operation.</exception>
   public static CMatrix LDivide(CMatrix A, CMatrix B)
   {
       // Left division solves A*X = B, so both matrices must have the same number of rows.
       int rowsA = A.mRows, rowsB = B.mRows;
       if (rowsA != rowsB)
           throw new SizeMismatchException("Matrices do not have the same number of rows.");
       // Delegates to Solve, which picks LU, pivoted QR or QR according to A's shape.
       return A.Solve(B);
   }

   /// <summary>
   /// Performs complex element by element division operation.
   /// </summary>
   /// <param name="alpha">The numerator complex scalar.</param>
   /// <param name="A">The denominator complex matrix.</param>
   /// <returns>
   /// The result of dividing complex scalar <paramref name="alpha"/> and complex
   /// matrix <paramref name="A"/>.
   /// </returns>
   /// <exception cref="ArithmeticException">Internal arithmetic operation causes zero on divide
   /// or other invalid condition to perform the operation.</exception> 
   public static CMatrix Divide(Complex alpha, CMatrix A)
   {
       // Delegates to the scalar-by-matrix / operator.
       return alpha / A;
   }

   /// <summary>
   /// Divides every element of A by the scalar alpha.
   /// </summary>
   public static CMatrix Divide(CMatrix A, Complex alpha)
   {
       return A / alpha;
   }

   /// <summary>
   /// Performs element by element right matrix division.
   /// </summary>
   /// <param name="A">The numerator complex matrix.</param>
   /// <param name="B">The denominator complex matrix.</param>
   /// <returns>
   /// The result of dividing matrices <paramref name="A"/> and <paramref name="B"/>.
   /// </returns>
   /// <exception cref="SizeMismatchException">Matrix <paramref name="A"/> and <paramref name="B"/>
   /// have different size on <see cref="CMatrix.Rows"/> or <see cref="CMatrix.Cols"/>, depending
   /// on divide operation applied.</exception>
   /// <exception cref="ArithmeticException">Internal arithmetic operation causes zero on divide
   /// or other invalid condition to perform the operation.</exception>
   public static CMatrix Divide(CMatrix A, CMatrix B)
   {
       // Right division X = A/B solves X*B = A, so A and B must have the same number of columns.
       int colsA = A.mCols, colsB = B.mCols;
       if (colsA != colsB)
           throw new SizeMismatchException("Matrices do not have ths same number of columns.");

       // Uses (B^T \ A^T)^T = A/B. For A 2x3 and B 4x3, Tb.Solve(Ta) is 4x2 and the result is 2x4.
       // The three temporaries are disposed and only the final transpose is returned.
       using(CMatrix Ta = A.Transpose(), Tb = B.Transpose(), z = Tb.Solve(Ta))
          return z.Transpose();
   }

   /// <summary>
   /// Determines whether the specified <see cref="CMatrix"/> has the same
   /// structure and cell values as the current <see cref="CMatrix"/>.
   /// </summary>
   /// <param name="obj">The <see cref="CMatrix"/> to compare with the
   /// current <see cref="CMatrix"/>.</param>
   /// <returns>
   /// <see langword="true"/> if the specified <see cref="CMatrix"/> is equal to the
   /// current <see cref="CMatrix"/>; otherwise, <see langword="false"/>.
   /// </returns>
   public override bool Equals(object obj)
   {
       // Anything that is not a CMatrix, including null, is unequal. Otherwise the == operator
       // decides.
       CMatrix A = obj as CMatrix;
       return ((A != null) && (this == A));
   }
   /// <summary>
   /// Returns a value indicating whether this <see cref="CMatrix"/> is equal to a given
   /// <see cref="CMatrix"/> to a precision of <c>1e-9</c>.
   /// </summary>
   /// <param name="A">The matrix to compare.</param>
   /// <returns>
   /// <see langword="true"/> if this <see cref="CMatrix"/> instance is equal to matrix
   /// <paramref name="A"/>; otherwise, <see langword="false"/>
   /// </returns>
   /// <seealso cref="CMatrix.IsEqual"/>
   public bool IsEqual(CMatrix A)
   {
        // The default absolute tolerance is 1e-9 per element.
        return IsEqual(A, 1e-09);
   }

   /// <summary>
   /// Tests whether the matrix is symmetric to a specified tolerance.
   /// </summary>
   /// <returns>
   /// <see langword="true"/> if this <see cref="CMatrix"/> is complex symmetric; otherwise,
   /// <see langword="false"/>.
   /// </returns>
   /// <remarks>A square matrix <c>S</c> is said to be complex symmetric if it is equal to its transpose;
   /// that is, if <c>S' = S</c>.</remarks>
   /// <seealso cref="CMatrix.IsHermitian"/>
   public bool IsSymmetric()
   {
       // Checks against the plain transpose, without conjugation, to a tolerance of 1e-9.
       return IsSymmetric(1e-09);
   }

  /// <summary>
  /// Tests whether the matrix is Hermitian to a specified tolerance, that is tests whether
  /// the conjugate transpose matrix of this <see cref="CMatrix"/> is equal to its original.
  /// </summary>
  /// <returns>
  /// <see langword="true"/> if this <see cref="CMatrix"/> is complex Hermitian; otherwise,
  /// <see langword="false"/>.
  /// </returns>
  /// <remarks>A square matrix <c>H</c> is said to be complex Hermitian if it is equal to its conjugate transpose;
  /// that is, if <c>H' = conj(H)</c>.</remarks>
  /// <seealso cref="CMatrix.IsSymmetric"/>
  public bool IsHermitian()
  {
      // Checks against the conjugate transpose to a tolerance of 1e-9.
      return IsHermitian(1e-09);
  }

   #region Properties

  /// <summary>
  /// Gets a pointer to inner data memory array.
  /// </summary>
  [XmlIgnore()]
  public unsafe IntPtr DataPtr
  {
      get 
      {
          // Exposes the raw native address. It is only valid until Dispose, and after Dispose it
          // is zero.
          return new IntPtr(nativeData);
      }
  }

   /// <summary>
   /// Gets or sets the number of rows in <seealso cref="CMatrix"/>.
   /// </summary>
   /// <value>
   /// <para>The number of rows that are available in <seealso cref="CMatrix"/>.</para>
   /// </value>
   /// <remarks>For a given matrix <c>M</c>, the number of rows is defined by
   /// <c>M.Rows</c>.</remarks>
   /// <exception cref="InvalidSizeException">The number of rows is not greater
   /// than zero.</exception>
   /// <exception cref="OutOfMemoryException">The current process could not allocate
   /// the needed matrix resource.</exception>
   [XmlIgnore()]
   public int Rows
   {
       get   { return mRows;  }
       // Setting rows resizes the native storage and keeps the column count.
       set   { Resize(value, mCols); }
   }

   /// <summary>
   /// Gets or sets the number of columns in <see cref="CMatrix"/>.
   /// </summary>
   /// <value>
   /// The number of columns that are available in <see cref="CMatrix"/>.
   /// </value>
   /// <remarks>For a given matrix <c>M</c>, the number of columns is defined by
   /// <c>M.Cols</c>.</remarks>
   /// <exception cref="InvalidSizeException">The number of columns is not greater
   /// than zero.</exception>
   /// <exception cref="OutOfMemoryException">The current process could not allocate
   /// the needed matrix resource.</exception>
   [XmlIgnore()]
   public int Cols
   {
       get   { return mCols; }
       // Setting columns resizes the native storage and keeps the row count.
       set   { Resize(mRows, value); }
   }

   /// <summary>
   /// Gets a value indicating whether this <see cref="CMatrix"/> is square.
   /// </summary>
   /// <value>
   /// <para>
   /// <see langword="true"/> if the number of <see cref="CMatrix.Rows"/>
   /// and <see cref="CMatrix.Cols"/> in this <see cref="CMatrix"/> are equal;
   /// otherwise <see langword="false"/>.
   /// </para>
   /// </value>
   public bool IsSquare
   {
       // A 1x1 matrix counts as square.
       get { return (mRows == mCols); }
   }

   #endregion

   #region Overriden from Object
   /// <summary>
   /// Returns a <see cref="String"/> that represents this <see cref="CMatrix"/>.
   /// </summary>
   /// <returns>A <see cref="String"/> representation of this <see cref="CMatrix"/>.</returns>
   /// <seealso cref="CMatrix.ToString(String)"/>
   /// <seealso cref="CMatrix.ToString(String, String)"/>
   /// <seealso cref="CMatrix.ToString(String, String, String, String, String)"/>
   /// <seealso cref="CMatrix.ToString(IFormatProvider, String)"/>
   /// <seealso cref="CMatrix.ToString(IFormatProvider, String, String, String, String, String)"/>
   public override string ToString()
   {
       // Default text form: current culture, F3, single-space separators, "| " and " |" borders,
       // one row per line.
       return ToString(System.Globalization.CultureInfo.CurrentCulture,
                        "F3", " ", "| ", " |\n", " |\n");
   }

   /// <summary>
   /// Returns a <see cref="String"/> that represents this <see cref="CMatrix"/>
   /// using the specified format.
   /// </summary>
   /// <param name="format"><para>
   /// A <see cref="String"/> that specifies the format.
   /// </para>
   /// <para>-or-</para>
   /// <para>
   /// <paramref name="format"/> contains either one of the characters,
   /// or a combination of these characters:
   /// </para>
   /// <table>
   /// <tr>
   /// <th>Format</th>
   /// <th>Meaning</th>
   /// </tr>
   /// <tr>
   /// <td>C</td>
   /// <td>Represents a monetary input.</td>
   /// </tr>
   /// <tr>
   /// <td>D</td>
   /// <td>Represents a decimal input or output.</td>
   /// </tr>
   /// <tr>
   /// <td>E</td>
   /// <td>Represents a scientific input or output.</td>
   /// </tr>
   /// <tr>
   /// <td>F</td>
   /// <td>Represents a fixed point output.</td>
   /// </tr>
   /// <tr>
   /// <td>G</td>
   /// <td>Represents a general input or output containing an
   /// integer, scientific notation or a "friendly" rounded
   /// fixed point numbers.</td>
   /// </tr>
   /// <tr>
   /// <td>N</td>
   /// <td>Represents a numeric input or output.</td>
   /// </tr>
   /// <tr>
   /// <td>P</td>
   /// <td>Represents a percentage input or output.</td>
   /// </tr>
   /// </table>
   /// <para>-or-</para>
   /// <para>
   /// <paramref name="format"/> is <see langword="null"/> or
   /// <see cref="String.Empty"/>. If not specified <c>F3</c> is assigned.
   /// </para>
   /// </param>
   /// <returns>
   /// A <see cref="String"/> representation of the value of this
   /// <see cref="CMatrix"/>, according to the provided format.
   /// </returns>
   /// <exception cref="System.FormatException">An error occured on
   /// matrix elements formatting.</exception>
   /// <seealso cref="CMatrix.ToString()"/>
   /// <seealso cref="CMatrix.ToString(String, String)"/>
   /// <seealso cref="CMatrix.ToString(String, String, String, String, String)"/>
   /// <seealso cref="CMatrix.ToString(IFormatProvider, String)"/>
   /// <seealso cref="CMatrix.ToString(IFormatProvider, String, String, String, String, String)"/>
   /// <seealso href="ms-help://MS.NETFrameworkSDKv1.1/cpguide/html/cpconformattingoverview.htm"/>
   public string ToString(string format)
   {
       // The separators and borders are the same as in the parameterless overload; only the
       // element format changes.
       return ToString(System.Globalization.CultureInfo.CurrentCulture, format,
                        " ", "| ", " |\n", " |\n");
   }

   /// <summary>
   /// Returns a <see cref="String"/> that represents this <see cref="CMatrix"/>
   /// using the specified format and separator.
   /// </summary>
   /// <param name="format">
   /// <para>
   /// A <see cref="String"/> that specifies the format.
   /// </para>
   /// <para>-or-</para>
   /// <para>
   /// <paramref name="format"/> contains either one of the characters,
   /// or a combination of these characters:
   /// </para>
   /// <table>
   /// <tr>
   /// <th>Format</th>
   /// <th>Meaning</th>
   /// </tr>
   /// <tr>
   /// <td>C</td>
   /// <td>Represents a monetary input.</td>
   /// </tr>
   /// <tr>
   /// <td>D</td>
   /// <td>Represents a decimal input or output.</td>
   /// </tr>
   /// <tr>
   /// <td>E</td>
   /// <td>Represents a scientific input or output.</td>
   /// </tr>
   /// <tr>
   /// <td>F</td>
   /// <td>Represents a fixed point output.</td>
   /// </tr>
   /// <tr>
   /// <td>G</td>
   /// <td>Represents a general input or output containing an
   /// integer, scientific notation or a "friendly" rounded
   /// fixed point numbers.</td>
   /// </tr>
   /// <tr>
   /// <td>N</td>
   /// <td>Represents a numeric input or output.</td>
   /// </tr>
   /// <tr>
   /// <td>P</td>
   /// <td>Represents a percentage input or output.</td>
   /// </tr>
   /// </table>
   /// <para>-or-</para>
   /// <para>
   /// <paramref name="format"/> is <see langword="null"/> or
   /// <see cref="String.Empty"/>. If not specified <c>F3</c> is assigned.
   /// </para>
   /// </param>
   /// <param name="separator">Cell each separator string.</param>
   /// <returns>
   /// A <see cref="String"/> representation of the value of this
   /// <see cref="CMatrix"/>, according to the provided format.
   /// </returns>
   /// <exception cref="System.FormatException">An error occured on
   /// matrix elements formatting.</exception>
   /// <remarks>The elements of each row of cells are separated using
   /// <paramref name="separator"/> string.</remarks>
   /// <seealso cref="CMatrix.ToString()"/>
   /// <seealso cref="CMatrix.ToString(String, String, String, String, String)"/>
   /// <seealso cref="CMatrix.ToString(IFormatProvider, String)"/>
   /// <seealso cref="CMatrix.ToString(IFormatProvider, String, String, String, String, String)"/>
   /// <seealso href="ms-help://MS.NETFrameworkSDKv1.1/cpguide/html/cpconformattingoverview.htm"/>
   public string ToString(string format, string separator)
   {
       // Only the cell separator changes; the borders and line ends keep their defaults.
       return ToString(System.Globalization.CultureInfo.CurrentCulture, format,
                        separator, "| ", " |\n", " |\n");
   }

   /// <summary>
   /// Returns a <see cref="String"/> that represents this <see cref="CMatrix"/>
   /// in a textual representation according to the provided format, separator,
   /// left border, right border and matrix end string.
   /// </summary>
   /// <param name="format">
   /// <para>
   /// A <see cref="String"/> that specifies the format.
   /// </para>
   /// <para>-or-</para>
   /// <para>
   /// <paramref name="format"/> contains either one of the characters,
   /// or a combination of these characters:
   /// </para>
   /// <table>
   /// <tr>
   /// <th>Format</th>
   /// <th>Meaning</th>
   /// </tr>
   /// <tr>
   /// <td>C</td>
   /// <td>Represents a monetary input.</td>
   /// </tr>
   /// <tr>
   /// <td>D</td>
   /// <td>Represents a decimal input or output.</td>
   /// </tr>
   /// <tr>
   /// <td>E</td>
   /// <td>Represents a scientific input or output.</td>
   /// </tr>
   /// <tr>
   /// <td>F</td>
   /// <td>Represents a fixed point output.</td>
   /// </tr>
   /// <tr>
   /// <td>G</td>
   /// <td>Represents a general input or output containing an
   /// integer, scientific notation or a "friendly" rounded
   /// fixed point numbers.</td>
   /// </tr>
   /// <tr>
   /// <td>N</td>
   /// <td>Represents a numeric input or output.</td>
   /// </tr>
   /// <tr>
   /// <td>P</td>
   /// <td>Represents a percentage input or output.</td>
   /// </tr>
   /// </table>
   /// <para>-or-</para>
   /// <para>
   /// <paramref name="format"/> is <see langword="null"/> or
   /// <see cref="String.Empty"/>. If not specified <c>F3</c> is assigned.
   /// </para>
   /// </param>
   /// <param name="separator">Cell each separator string.</param>
   /// <param name="leftBorder">A string at the begin of each row.</param>
   /// <param name="rightBorder">A string at the end of each row.</param>
   /// <param name="endMatrix">A string that defines the end of the matrix.</param>
   /// <returns>A <see cref="String"/> representation of the value of this
   /// <see cref="CMatrix"/>, according to the provided format, separator,
   /// left border, right border and matrix end string.</returns>
   /// <exception cref="System.FormatException">An error occured on
   /// matrix elements formatting.</exception>
   /// <seealso cref="CMatrix.ToString(IFormatProvider, String)"/>
   /// <seealso cref="CMatrix.ToString(IFormatProvider, String, String, String, String, String)"/>
   /// <seealso cref="CMatrix.ToString()"/>
   /// <seealso cref="CMatrix.ToString(String)"/>
   /// <seealso cref="CMatrix.ToString(String, String)"/>
   /// <seealso href="ms-help://MS.NETFrameworkSDKv1.1/cpguide/html/cpconformattingoverview.htm"/>
   public string ToString(string format, string separator,
                           string leftBorder, string rightBorder, string endMatrix)
   {
       // Uses the current culture for number formatting.
       return ToString(System.Globalization.CultureInfo.CurrentCulture, format,
                        separator, leftBorder, rightBorder, endMatrix);
   }

   /// <summary>
   /// Returns a <see cref="String"/> that represents this <see cref="CMatrix"/>
   /// using the specified format and provider.
   /// </summary>
   /// <param name="provider">Format provider.</param>
   /// <param name="format">
   /// <para>
   /// A <see cref="String"/> that specifies the format.
   /// </para>
   /// <para>-or-</para>
   /// <para>
   /// <paramref name="format"/> contains either one of the characters,
   /// or a combination of these characters:
   /// </para>
   /// <table>
   /// <tr>
   /// <th>Format</th>
   /// <th>Meaning</th>
   /// </tr>
   /// <tr>
   /// <td>C</td>
   /// <td>Represents a monetary input.</td>
   /// </tr>
   /// <tr>
   /// <td>D</td>
   /// <td>Represents a decimal input or output.</td>
   /// </tr>
   /// <tr>
   /// <td>E</td>
   /// <td>Represents a scientific input or output.</td>
   /// </tr>
   /// <tr>
   /// <td>F</td>
   /// <td>Represents a fixed point output.</td>
   /// </tr>
   /// <tr>
   /// <td>G</td>
   /// <td>Represents a general input or output containing an
   /// integer, scientific notation or a "friendly" rounded
   /// fixed point numbers.</td>
   /// </tr>
   /// <tr>
   /// <td>N</td>
   /// <td>Represents a numeric input or output.</td>
   /// </tr>
   /// <tr>
   /// <td>P</td>
   /// <td>Represents a percentage input or output.</td>
   /// </tr>
   /// </table>
   /// <para>-or-</para>
   /// <para>
   /// <paramref name="format"/> is <see langword="null"/> or
   /// <see cref="String.Empty"/>. If not specified <c>F3</c> is assigned.
   /// </para>
   /// </param>
   /// <returns>A <see cref="String"/> representation of this <see cref="CMatrix"/>.</returns>
   /// <exception cref="System.FormatException">An error occured on
   /// matrix elements formatting.</exception>
   /// <seealso cref="CMatrix.ToString()"/>
   /// <seealso cref="CMatrix.ToString(String)"/>
   /// <seealso cref="CMatrix.ToString(String, String)"/>
   /// <seealso cref="CMatrix.ToString(String, String, String, String, String)"/>
   /// <seealso cref="CMatrix.ToString(IFormatProvider, String, String, String, String, String)"/>
   public string ToString(IFormatProvider provider, string format)
   {
       // Uses the caller's provider with the default separator and borders.
       return ToString(provider, format, " ", "| ", " |\n", " |\n");
   }

   /// <summary>
   /// Fills an <see cref="CMatrix"/> with random numbers.
   /// </summary>
   /// <seealso cref="CMatrix.FillRandom(double,double)"/>
   /// <seealso cref="CMatrix.FillRandom(double,double,int)"/>
   /// <seealso cref="CMatrix.RandomSeed"/>
   /// <seealso cref="CMatrix.RandomInit()"/>
   /// <seealso cref="CMatrix.RandomInit(int)"/>
   /// <seealso cref="Function.Rnd()"/>
   public void FillRandom()
   {
        // The default range is 0 to 10. The third argument 0 is passed as given to the
        // three-argument overload.
        FillRandom(0, 10, 0);
   }

   /// <summary>
   /// Fills the <see cref="CMatrix"/> with random numbers in a specified range.
   /// </summary>
   /// <param name="lowerBound">The lower random number limit.</param>
   /// <param name="upperBound">The upper random number limit.</param>
   /// <seealso cref="CMatrix.FillRandom()"/>
   /// <seealso cref="CMatrix.FillRandom(double,double,int)"/>
   /// <seealso cref="CMatrix.RandomSeed"/>
   /// <seealso cref="CMatrix.RandomInit()"/>
   /// <seealso cref="CMatrix.RandomInit(int)"/>
   /// <seealso cref="Function.Rnd()"/>
   public void FillRandom(double lowerBound, double upperBound)
   {
        // Uses the caller's range, with the third argument fixed at 0.
        FillRandom(lowerBound, upperBound, 0);
   }

   #endregion

   /// <summary>
   /// Creates an exact copy of this <see cref="CMatrix"/>.
   /// </summary>
   /// <returns>An exact copy of this <see cref="CMatrix"/>.</returns>
   public virtual unsafe CMatrix Clone()
   {
        // Builds a new matrix of the same shape from this matrix's native data.
        return new CMatrix(nativeData, mRows, mCols);
   }

   /// <summary>
   /// Returns the multiplication of two complex matrices,
   /// <paramref name="A"/> and the current <see cref="CMatrix"/>.
   /// </summary>
   /// <param name="A">The right complex matrix operand of the
   /// multiplication operation.</param>
   /// <returns>The matrix resulting from the multiplication of
   /// the current complex <see cref="CMatrix"/> by <paramref name="A"/>.</returns>
   /// <exception cref="SizeMismatchException">Size of the matrices do not match.</exception>
   public CMatrix Times(CMatrix A)
   {
        return this * A;
   }

   /// <summary>
   /// Returns the multiplication of current <see cref="CMatrix"/> for a given
   /// <paramref name="x"/> complex vector.
   /// </summary>
   /// <param name="x">The complex vector to multiplied for the current <see cref="CMatrix"/>.</param>
   /// <returns>The result of the complex matrix multiplication.</returns>
   public CMatrix Times(CVector x)
   {
       // The product is A times x, a vector of length Rows. x must have Cols elements.
       using (CVector z = new CVector(mRows))
       {
           Multiply(Complex.One, TransposeMode.NotTransposed, this, x, Complex.Zero, z);
           // The vector is returned through the vector-to-matrix conversion, as a Rows-by-1 matrix
           // that copies its data, so the vector itself is disposed.
           return z;
       }
   }

   /// <summary>
   /// Returns a <see cref="CMatrix"/> that represents the inverse of the
   /// current <see cref="CMatrix"/>.
   /// </summary>
   /// <returns>The inverse of the real <see cref="CMatrix"/>.</returns>
   /// <exception cref="ArithmeticException">Internal arithmetic operation causes zero on divide
   /// or other invalid condition to perform invertion.</exception>
   public CMatrix Inverse()
   {
        // The factorization is disposed once its inverse is produced; the returned matrix stays
        // with the caller.
        using(ComplexLuFactorization lu = new ComplexLuFactorization(this))
            return lu.Inverse();
   }

   /// <summary>
   /// Returns a <see cref="CMatrix"/> that represents the Moore-Penrose pseudoinverse
   /// of a rectangular matrix.
   /// </summary>
   /// <returns>An <b>N</b>-by<b>M</b> matrix <c>X</c>.</returns>
   /// <remarks>This matrix is such that: <c>M*X*M = M</c> and <c>X*M*X = X</c>
   /// are fulfilled. The matrix <c>X</c> has the same size as <c>M'</c>.</remarks>
   /// <seealso cref="CMatrix.PseudoInverse(Double)"/>
   public CMatrix PseudoInverse()
   {
        // The SVD is disposed after the pseudoinverse is built. The result is Cols by Rows.
        using(CSVD svd = new CSVD(this))
            return svd.PseudoInverse();
   }
   
   /// <summary>
   /// Returns a <see cref="CMatrix"/> that represents the Moore-Penrose pseudoinverse
   /// of a rectangular matrix.
   /// </summary>
   /// <returns>An <b>N</b>-by<b>M</b> matrix <c>X</c>.</returns>
   /// <remarks>This matrix is such that: <c>M*X*M = M</c> and <c>X*M*X = X</c>
   /// are fulfilled. The matrix <c>X</c> has the same size as <c>M'</c>.</remarks>
   /// <seealso cref="CMatrix.PseudoInverse(Double)"/>
   public CMatrix PseudoInverse(double tolerance)
   {
       // The tolerance is passed to the SVD, which decides which singular values count as zero.
       using (CSVD svd = new CSVD(this))
           return svd.PseudoInverse(tolerance);
   }

    /// <summary>
   /// Gets the matrix diagonal in a complex vector object.
   /// </summary>
   /// <returns>The complex vector containing the matrix diagonal of the current
   /// <see cref="CMatrix"/>.</returns>
   public unsafe CVector Diagonal()
   {
       // The diagonal of a rectangular matrix has min(Rows, Cols) entries.
       int size = Math.Min(mRows, mCols);
       // Storage is column-major, so stepping Rows+1 moves down one row and right one column. For
       // a 3x3 matrix the steps land on elements 0, 4 and 8, and the step constructor copies them
       // into new memory.
       return new CVector(nativeData, size, mRows + 1);
   }

   /// <summary>
   /// Returns the rank of the current <see cref="CMatrix"/>.
   /// </summary>
   /// <returns>The effective mathematical rank of the matrix.</returns>
   public int Rank()
   {
      // The second argument is true here, unlike the SVD used for the pseudoinverse.
      CSVD svd = new CSVD(this, true);
      int rank = svd.Rank();
      // Disposed by hand instead of with using, so an exception from Rank leaves the native memory
      // to the finalizer path.
      svd.Dispose();
      return rank;
   }

   /// <summary>
   /// Returns a complex value that represents the determinant of the current
   /// <see cref="CMatrix"/>.
   /// </summary>
   /// <returns>The determinant of this complex <see cref="CMatrix"/> instance.</returns>
   public Complex Determinant()
   {
       // The determinant comes from the LU factors.
       ComplexLuFactorization lu = new ComplexLuFactorization(this);
       Complex res = lu.Determinant();
       lu.Dispose();
       return res;
   }

    /// <summary>
    /// Returns the solution of a linear system with given right hands.
    /// </summary>
    /// <param name="rightHands">A complex matrix containing the right sides of
    /// a system.</param>
    /// <returns>A matrix containing the solution of the linear systems.</returns>
    /// <exception cref="SizeMismatchException">Right hand sides matrix
    /// is not sized correctly.</exception>
    /// <exception cref="SizeMismatchException">Matrix <paramref name="rightHands"/>
    /// have a different number of <see cref="CMatrix.Rows"/> from <see cref="CMatrix"/>.</exception>
    /// <exception cref="OutOfMemoryException">The current process could not allocate
    /// the needed memory to execute the function.</exception>
    public CMatrix Solve(CMatrix rightHands)
    {
        // Each column of rightHands is one right-hand side, so its row count must match this
        // matrix's row count.
        int m = this.mRows;
        if (rightHands.mRows != m)
            throw new SizeMismatchException("Right hand sides matrix not sized correctly.");

        CMatrix res;
        int n = this.mCols;
        // Square systems try LU first.
        if (m == n) //use LU only for square matrices
        {
            ComplexLuFactorization lu = new ComplexLuFactorization(this);
            // A singular LU is dropped and the code falls through to the QR solver at the end, so
            // singular square systems still return a result.
            if (!lu.IsSingular) //test singularity
            {
                res = lu.Solve(rightHands);
                lu.Dispose();
                return res;
            }
            lu.Dispose();
        }
        else if (m > n)
        {
            ComplexPivotedQrFactorization qr = new ComplexPivotedQrFactorization(this);
            res = qr.Solve(rightHands);
            qr.Dispose();
            return res;
        }
        // Reached for wide systems and for singular square ones.
        ComplexQrFactorization lq = new ComplexQrFactorization(this);
        res = lq.Solve(rightHands);
        lq.Dispose();
        return res;
     }
   
    #region Static Member Functions

    /// <summary>
    /// Concatenates horizontally two matrices respectively left and right.
    /// </summary>
    /// <param name="A">The left <see cref="CMatrix"/> operand of the concatenate operation.</param>
    /// <param name="B">The right <see cref="CMatrix"/> operand of the concatenate operation.</param>
    /// <returns>A <see cref="CMatrix"/> resulting from the concatenated matrices.</returns>
    /// <exception cref="SizeMismatchException">Matrices are not compatible for the
    /// concatenation operation.</exception>
    public static CMatrix Concatenate(CMatrix A, CMatrix B)
    {
        // Concatenation defaults to horizontal, so A and B need the same number of rows.
        return Concatenate(A, B, ConcatenateMode.Horizontally);
    }

    #endregion
    #endregion

    #region Storage and Arithmetic

    /// <summary>
    /// Allocates a rows-by-cols matrix with every element zero.
    /// </summary>
    public unsafe CMatrix(int rows, int cols)
    {
        if ((long)rows * cols > NmlConfiguration.MaxSize)
            throw new InvalidSizeException();
        mRows = rows;
        mCols = cols;
        mCells = rows * cols;
        nativeData = NativeMath._malloc_Complex((ulong)mCells);
    }

    /// <summary>
    /// Copies a two dimensional array; an empty array is rejected.
    /// </summary>
    public unsafe CMatrix(Complex[,] array) : this(array.GetLength(0), array.GetLength(1))
    {
        if (mCells == 0)
            throw new InvalidSizeException();
        for (int j = 0; j < mCols; j++)
            for (int i = 0; i < mRows; i++)
                nativeData[i + j * mRows] = array[i, j];
    }

    /// <summary>
    /// Copies the matrix into storage of its own.
    /// </summary>
    public unsafe CMatrix(CMatrix A) : this(A.mRows, A.mCols)
    {
        NativeMath.cblas_zcopy(mCells, A.nativeData, 1, nativeData, 1);
    }

    /// <summary>
    /// Copies rows·cols elements from data; the caller keeps and frees its buffer.
    /// </summary>
    internal unsafe CMatrix(_NML_Complex* data, int rows, int cols)
    {
        mRows = rows;
        mCols = cols;
        mCells = rows * cols;
        nativeData = NativeMath._malloc_Complex((ulong)mCells);
        NativeMath.cblas_zcopy(mCells, data, 1, nativeData, 1);
    }

    /// <summary>
    /// Deserializes through the size-checked constructor.
    /// </summary>
    protected unsafe CMatrix(SerializationInfo info, StreamingContext context)
        : this(info.GetInt32("rows"), info.GetInt32("cols"))
    {
        double[] data = (double[])info.GetValue("data", typeof(double[]));
        System.Runtime.InteropServices.Marshal.Copy(data, 0, new IntPtr(nativeData), 2 * mCells);
    }

    public unsafe void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        double[] data = new double[2 * mCells];
        System.Runtime.InteropServices.Marshal.Copy(new IntPtr(nativeData), data, 0, 2 * mCells);
        info.AddValue("rows", mRows);
        info.AddValue("cols", mCols);
        info.AddValue("data", data);
    }

    private static unsafe CMatrix Map(CMatrix A, ComplexFunction1Cmp function)
    {
        CMatrix z = new CMatrix(A.mRows, A.mCols);
        for (int i = 0; i < A.mCells; i++)
            z.nativeData[i] = function(A.nativeData[i]);
        return z;
    }

    private static unsafe CMatrix Map(CMatrix A, CMatrix B, ComplexFunction2Cmp function)
    {
        if (A.mRows != B.mRows || A.mCols != B.mCols)
            throw new SizeMismatchException();
        CMatrix z = new CMatrix(A.mRows, A.mCols);
        for (int i = 0; i < A.mCells; i++)
            z.nativeData[i] = function(A.nativeData[i], B.nativeData[i]);
        return z;
    }

    public static CMatrix operator +(CMatrix A, CMatrix B)
    {
        return Map(A, B, (a, b) => a + b);
    }

    public static CMatrix operator -(CMatrix A)
    {
        return Map(A, a => -a);
    }

    public static CMatrix operator -(CMatrix A, CMatrix B)
    {
        return Map(A, B, (a, b) => a - b);
    }

    public static CMatrix operator /(Complex alpha, CMatrix A)
    {
        return Map(A, a => alpha / a);
    }

    public static CMatrix operator /(CMatrix A, Complex alpha)
    {
        return Map(A, a => a / alpha);
    }

    /// <summary>
    /// Equal when both are null, or when they have the same shape and agree to 1e-9.
    /// </summary>
    public static bool operator ==(CMatrix A, CMatrix B)
    {
        if (ReferenceEquals(A, B))
            return true;
        if (ReferenceEquals(A, null) || ReferenceEquals(B, null))
            return false;
        return A.IsEqual(B, 1e-09);
    }

    public override int GetHashCode()
    {
        return mRows ^ (mCols << 16);
    }

    /// <summary>
    /// True when the matrices have the same shape and every pair of elements differs by at most
    /// tolerance.
    /// </summary>
    public unsafe bool IsEqual(CMatrix A, double tolerance)
    {
        if (mRows != A.mRows || mCols != A.mCols)
            return false;
        for (int i = 0; i < mCells; i++)
            if (Complex.Abs((Complex)nativeData[i] - A.nativeData[i]) > tolerance)
                return false;
        return true;
    }

    private unsafe bool IsMirrored(double tolerance, bool conjugate)
    {
        if (!IsSquare)
            return false;
        for (int j = 0; j < mCols; j++)
            for (int i = 0; i <= j; i++)
            {
                Complex mirror = nativeData[j + i * mRows];
                if (Complex.Abs((Complex)nativeData[i + j * mRows] - (conjugate ? Complex.Conjugate(mirror) : mirror)) > tolerance)
                    return false;
            }
        return true;
    }

    public bool IsSymmetric(double tolerance)
    {
        return IsMirrored(tolerance, false);
    }

    public bool IsHermitian(double tolerance)
    {
        return IsMirrored(tolerance, true);
    }

    /// <summary>
    /// Returns the plain transpose, without conjugation.
    /// </summary>
    public unsafe CMatrix Transpose()
    {
        CMatrix z = new CMatrix(mCols, mRows);
        for (int j = 0; j < mCols; j++)
            NativeMath.cblas_zcopy(mRows, nativeData + j * mRows, 1, z.nativeData + j, mCols);
        return z;
    }

    /// <summary>
    /// Moves the matrix into new storage of the given shape; the overlapping block is kept and
    /// new elements are zero.
    /// </summary>
    public unsafe void Resize(int rows, int cols)
    {
        if ((long)rows * cols > NmlConfiguration.MaxSize)
            throw new InvalidSizeException();
        _NML_Complex* data = NativeMath._malloc_Complex((ulong)((long)rows * cols));
        for (int j = 0; j < Math.Min(cols, mCols); j++)
            NativeMath.cblas_zcopy(Math.Min(rows, mRows), nativeData + j * mRows, 1, data + j * rows, 1);
        NativeMath._free_mem_int(nativeData);
        nativeData = data;
        mRows = rows;
        mCols = cols;
        mCells = rows * cols;
    }

    public unsafe Complex[,] ToArray()
    {
        Complex[,] array = new Complex[mRows, mCols];
        for (int j = 0; j < mCols; j++)
            for (int i = 0; i < mRows; i++)
                array[i, j] = nativeData[i + j * mRows];
        return array;
    }

    /// <summary>
    /// Places B right of A (same number of rows) or below A (same number of columns).
    /// </summary>
    public static unsafe CMatrix Concatenate(CMatrix A, CMatrix B, ConcatenateMode mode)
    {
        CMatrix z;
        if (mode == ConcatenateMode.Horizontally)
        {
            if (A.mRows != B.mRows)
                throw new SizeMismatchException("Matrices do not have the same number of rows.");
            z = new CMatrix(A.mRows, A.mCols + B.mCols);
            NativeMath.cblas_zcopy(A.mCells, A.nativeData, 1, z.nativeData, 1);
            NativeMath.cblas_zcopy(B.mCells, B.nativeData, 1, z.nativeData + A.mCells, 1);
        }
        else
        {
            if (A.mCols != B.mCols)
                throw new SizeMismatchException("Matrices do not have the same number of columns.");
            z = new CMatrix(A.mRows + B.mRows, A.mCols);
            for (int j = 0; j < A.mCols; j++)
            {
                NativeMath.cblas_zcopy(A.mRows, A.nativeData + j * A.mRows, 1, z.nativeData + j * z.mRows, 1);
                NativeMath.cblas_zcopy(B.mRows, B.nativeData + j * B.mRows, 1, z.nativeData + j * z.mRows + A.mRows, 1);
            }
        }
        return z;
    }

    private static int OpRows(TransposeMode mode, CMatrix A)
    {
        return (mode == TransposeMode.NotTransposed) ? A.mRows : A.mCols;
    }

    private static int OpCols(TransposeMode mode, CMatrix A)
    {
        return (mode == TransposeMode.NotTransposed) ? A.mCols : A.mRows;
    }

    /// <summary>
    /// C = alpha·op(A)·op(B) + beta·C.
    /// </summary>
    public static unsafe void Multiply(Complex alpha, TransposeMode transA, CMatrix A,
                                       TransposeMode transB, CMatrix B, Complex beta, CMatrix C)
    {
        int m = OpRows(transA, A), k = OpCols(transA, A), n = OpCols(transB, B);
        if (OpRows(transB, B) != k || C.mRows != m || C.mCols != n)
            throw new SizeMismatchException();
        _NML_Complex a = alpha, b = beta;
        NativeMath.cblas_zgemm(NativeMath.ColMajor, NativeMath.NoTrans + (int)transA, NativeMath.NoTrans + (int)transB,
            m, n, k, &a, A.nativeData, Math.Max(1, A.mRows), B.nativeData, Math.Max(1, B.mRows),
            &b, C.nativeData, Math.Max(1, C.mRows));
    }

    /// <summary>
    /// y = alpha·op(A)·x + beta·y.
    /// </summary>
    public static unsafe void Multiply(Complex alpha, TransposeMode transA, CMatrix A,
                                       CVector x, Complex beta, CVector y)
    {
        if (OpCols(transA, A) != x.Length || OpRows(transA, A) != y.Length)
            throw new SizeMismatchException();
        _NML_Complex a = alpha, b = beta;
        NativeMath.cblas_zgemv(NativeMath.ColMajor, NativeMath.NoTrans + (int)transA, A.mRows, A.mCols,
            &a, A.nativeData, Math.Max(1, A.mRows), x.nativeData, 1, &b, y.nativeData, 1);
    }

    public unsafe string ToString(IFormatProvider provider, string format, string separator,
                                  string leftBorder, string rightBorder, string endMatrix)
    {
        return Format(nativeData, mRows, mCols, provider, format, separator, leftBorder, rightBorder, endMatrix);
    }

    /// <summary>
    /// Writes column-major complex data as CSparseMatrix.ToString writes its cells: "(re,imi)",
    /// each part padded to the widest part of any cell, the rightBorder between rows and
    /// endMatrix after the last.
    /// </summary>
    internal static unsafe string Format(_NML_Complex* data, int rows, int cols, IFormatProvider provider,
        string format, string separator, string leftBorder, string rightBorder, string endMatrix)
    {
        int width = 0;
        for (int i = 0; i < rows * cols; i++)
            width = Math.Max(width, Math.Max(data[i].re.ToString(format, provider).Length,
                                             data[i].im.ToString(format, provider).Length));
        System.Text.StringBuilder output = new System.Text.StringBuilder();
        for (int i = 0; i < rows; i++)
        {
            output.Append(leftBorder);
            for (int j = 0; j < cols; j++)
            {
                _NML_Complex cell = data[i + j * rows];
                output.Append("(").Append(cell.re.ToString(format, provider).PadLeft(width)).Append(",")
                      .Append(cell.im.ToString(format, provider).PadLeft(width)).Append("i)");
                if (j < cols - 1)
                    output.Append(separator);
            }
            if (i < rows - 1)
                output.Append(rightBorder);
        }
        return output.Append(endMatrix).ToString();
    }

    /// <summary>
    /// Fills real and imaginary parts with uniform random numbers from lowerBound up to
    /// upperBound. A seed of 0 draws from the library's shared generator.
    /// </summary>
    public unsafe void FillRandom(double lowerBound, double upperBound, int seed)
    {
        Fill(nativeData, mCells, lowerBound, upperBound, seed);
    }

    internal static unsafe void Fill(_NML_Complex* data, int count, double lowerBound, double upperBound, int seed)
    {
        Random random = RandomServer.GetRandom(seed);
        for (int i = 0; i < count; i++)
        {
            data[i].re = lowerBound + (upperBound - lowerBound) * random.NextDouble();
            data[i].im = lowerBound + (upperBound - lowerBound) * random.NextDouble();
        }
    }

    #endregion

    #region IDisposable Implementation
    /// <summary>
    /// Releases all resources used by this <see cref="CMatrix"/>.
    /// </summary>
    protected virtual unsafe void Dispose(bool disposing)
    {
        // The flag is set only on this path, which makes repeated Dispose calls harmless.
        if (disposing)
        {
            if (!_disposed)
            {
	        NativeMath._free_mem_int(nativeData);   nativeData = null;
            }
            _disposed = true;
        }
        else
        {
            // The finalizer path frees native memory only.
            DisposeNotManaged();
        }
    }

   /// <summary>
   /// Releases all the resources used by the current <see cref="CMatrix"/>.
   /// </summary>
   /// <seealso cref="CMatrix.Dispose(bool)"/>
   /// <seealso href="ms-help://MS.NETFrameworkSDKv1.1/cpref/html/frlrfSystemIDisposableClassDisposeTopic.htm"/>
   public void Dispose()
   {
        Dispose(true);
        // The native memory is already released, so finalization is skipped.
        GC.SuppressFinalize(this);
   }
   #endregion
}

[Serializable()]
public partial class CVector : ICloneable, ISerializable, IDisposable
{
    #region Protected Members
       /// <summary>
       /// Element count, excluded from default serialization like the other native-state fields.
       /// </summary>
       [NonSerialized()]
        private int mCells;

    [NonSerialized()]
    private bool _disposed = false;
    /// <summary>
    /// Native storage owned by this vector. It is either allocated by the vector or handed to it by
    /// the constructor that takes a pointer and a size.
    /// </summary>
    [NonSerialized()]
    internal unsafe _NML_Complex* nativeData;

    #endregion
    #region Public Members

    #region ICloneable Members

    object ICloneable.Clone()
    {
        return Clone();
    }
    #endregion

    /// <summary>
    /// Releases all the resources used by this <see cref="CVector"/>.
    /// </summary>
    private unsafe void CVectorDispose()
    {
        // The flag keeps the same block from being freed twice.
        if (!_disposed)
        {
	    NativeMath._free_mem_int(nativeData); nativeData = null;
        }
        _disposed = true;
    }

    /// <summary>
    /// Releases the all unmanaged resources of the current <see cref="CVector"/>.
    /// </summary>
    private unsafe void DisposeNotManaged()
    {
        // Frees native memory without setting the disposed flag.
        if (!_disposed)
        {
	    NativeMath._free_mem_int(nativeData); nativeData = null;
        }
    }

    /// <summary>
    /// Adopts the given pointer without copying. The vector then frees it on Dispose, so the caller
    /// must not free it or keep using it.
    /// </summary>
    internal unsafe CVector(_NML_Complex* data, int size)
    {
        mCells = size;
        nativeData = data;
    }

    internal unsafe CVector(_NML_Complex* data, int size, int step)
    {
        mCells = size;
        // This constructor always allocates its own block, so the vector never shares memory with
        // the source.
        nativeData = NativeMath._malloc_Complex((ulong)size);
        // Copies size elements, reading the source every step elements. With step 1 this is a
        // plain copy; with Rows+1 it collects a diagonal.
        NativeMath.cblas_zcopy(mCells, data, step, nativeData, 1);
    }

    /// <summary>
    /// Gets a pointer to inner data memory array.
    /// </summary>
    [XmlIgnore()]
    public unsafe IntPtr DataPtr
    {
        get
        {
            // The address is only valid until Dispose; after Dispose it is zero.
            return new IntPtr(nativeData);
        }
    }

   /// <summary>
   /// Gets or sets the cells length of the <see cref="CVector"/>.
   /// </summary>
   [XmlIgnore()]
   public int Length
   {
       get { return mCells; }
       // Resize runs only when the length actually changes, so setting the same length keeps the
       // data and skips reallocation.
       set { if (value != mCells) Resize(value); }
   }

   /// <summary>
   /// Performs an implicit conversion from an array of <see cref="Complex"/> to
   /// a <see cref="CVector"/>.
   /// </summary>
   /// <param name="array">The complex array.</param>
   /// <returns>
   /// The <see cref="CVector"/> object containing the same elements as the input array.
   /// </returns>
   /// <exception cref="InvalidSizeException">The array is empty.</exception>
   public static implicit operator CVector(Complex[] array)
   {
       // The same size checks as the array constructor apply; an empty array is rejected.
       return new CVector(array);
   }
   
   /// <summary>
   /// Performs an implicit conversion from a complex vector object to 
   /// an one dimensional array of <see cref="Complex"/>.
   /// </summary>
   /// <param name="vector">The complex vector to be converted.</param>
   /// <returns>
   /// One-dimensional array of <see cref="Complex"/> representing the input vector.
   /// </returns>
    public static implicit operator Complex[](CVector vector)
    {
        // Produces a new managed array of the elements.
        return vector.ToArray();
    }

    /// <summary>
    /// Performs an implicit conversion from a complex vector to a complex matrix.
    /// </summary>
    /// <param name="vector">The complex vector to be converted.</param>
    /// <returns>
    /// The <see cref="CMatrix"/> instance containing the input vector as a data
    /// value with a single column.
    /// </returns>
    public static unsafe implicit operator CMatrix(CVector vector)
    {
        // An n-element vector becomes an n-by-1 matrix built from the vector's native data.
        return new CMatrix(vector.nativeData, vector.mCells, 1);
    }  

    /// <summary>
    /// Determines whether the specified complex vectors differ in dimension
    /// or values.
    /// </summary>
    /// <param name="x">The first complex vector to compare.</param>
    /// <param name="y">The second complex vector to compare.</param>
    /// <returns>
    /// <see langword="true"/> if the complex vectors are not equal;
    /// otherwise <see langword="false"/>.
    /// </returns>
    public static bool operator !=(CVector x, CVector y)
    {
        // Defined through ==, so the two operators always agree.
        return !(x == y);
    }

    /// <summary>
    /// Performs an addition of a complex vector element-by-element with a scalar.
    /// </summary>
    /// <param name="x">The first operand.</param>
    /// <param name="alpha">The second operand.</param>
    /// <returns>
    /// The <see cref="CVector"/> object resulting from the addition between 
    /// the <paramref name="x"/> and the scalar.
    /// </returns>
    public static CVector Add(CVector x, Complex alpha)
    {
        // Adds alpha to every element.
        return x + alpha;
    }
    
      /// <summary>
      /// Performs an element-by-element addition of two complex vectors.
      /// </summary>
      /// <param name="x">The first complex vector operand.</param>
      /// <param name="y">The second complex vector operand.</param>
      /// <returns>
      /// The <see cref="CVector"/> object resulting from the addition
      /// of <paramref name="x"/> and <paramref name="y"/>.
      /// </returns>
    public static CVector Add(CVector x, CVector y)
    {
        return x + y;
    }

    /// <summary>
    /// Performs a subtraction of a scalar element-by-element with a complex vector.
    /// </summary>
    /// <param name="alpha">The first operand (complex scalar).</param>
    /// <param name="x">The second operand (complex vector).</param>
    /// <returns>
    /// The <see cref="CVector"/> object resulting from the subtraction of
    /// the complex vector from the complex scalar.
    /// </returns>
    public static CVector Subtract(Complex alpha, CVector x)
    {
        // Each element of the result is alpha minus the matching element of x.
        return alpha - x;
    }

    /// <summary>
    /// Performs a subtraction of a complex vector element-by-element with a scalar.
    /// </summary>
    /// <param name="x">The complex vector operand.</param>
    /// <param name="alpha">The complex scalar operand.</param>
    /// <returns>
    /// The <see cref="CVector"/> object resulting from the subtraction of the
    /// scalar from complex vector.
    /// </returns>
    public static CVector Subtract(CVector x, Complex alpha)
    {
        // Subtracts alpha from every element.
        return x - alpha;
    }

    /// <summary>
    /// Performs an element-by-element subtraction of two complex vectors.
    /// </summary>
    /// <param name="x">The first complex vector operand.</param>
    /// <param name="y">The second complex vector operand.</param>
    /// <returns>
    /// The <see cref="CVector"/> object resulting from the subtraction of the
    /// complex vectors <paramref name="x"/> and <paramref name="y"/>.
    /// </returns>
    public static CVector Subtract(CVector x, CVector y)
    {
        return x - y;
    }

    /// <summary>
    /// Performs a multiplication of a complex vector by a scalar.
    /// </summary>
    /// <param name="x">The complex vector operand.</param>
    /// <param name="alpha">The complex scalar operand.</param>
    /// <returns>
    /// The <see cref="CVector"/> object resulting from the multiplication of the complex vector
    /// <paramref name="x"/> and the scalar <paramref name="alpha"/>.
    /// </returns>
    public static CVector Multiply(CVector x, Complex alpha)
    {
        // Multiplies every element by alpha.
        return x * alpha;
    }

    /// <summary>
    /// Performs an element-by-element multiplication of two complex vectors.
    /// </summary>
    /// <param name="x">The first complex vector operand.</param>
    /// <param name="y">The second complex vector operand.</param>
    /// <returns>
    /// The <see cref="CVector"/> object resulting from the multiplication of the complex vectors 
    /// <paramref name="x"/> and <paramref name="y"/>.
    /// </returns>
    /// <exception cref="SizeMismatchException">Vectors are not the same dimension.
    /// </exception>
    public static CVector Multiply(CVector x, CVector y)
    {
        // Element-by-element product, not a dot product; the lengths must match.
        return x * y;
    }

    /// <summary>
    /// Performs a division element-by-element of a scalar by a complex vector.
    /// </summary>
    /// <param name="alpha">The first operand (complex scalar).</param>
    /// <param name="x">The second operand (complex vector).</param>
    /// <returns>
    /// The <see cref="CVector"/> object resulting from the division of the scalar
    /// by the complex vector.
    /// </returns>
    public static CVector Divide(Complex alpha, CVector x)
    {
        // Each element of the result is alpha divided by the matching element of x.
        return alpha / x;
    }

    /// <summary>
    /// Divides every element of x by the scalar alpha.
    /// </summary>
    public static CVector Divide(CVector x, Complex alpha)
    {
        return x / alpha;
    }

    /// <summary>
    /// Element-by-element quotient of x and y.
    /// </summary>
    public static CVector Divide(CVector x, CVector y)
    {
        return x / y;
    }
   /// <summary>
   /// Determines whether the specified complex vector has the same dimension
   /// and values as the current complex vector.
   /// </summary>
   /// <param name="obj">The complex vector to compare with the current complex vector.</param>
   /// <returns>
   /// <see langword="true"/> if the specified complex vector is equal to
   /// the current one; otherwise <see langword="false"/>.
   /// </returns>
   public override bool Equals(object obj)
   {
       // Anything that is not a CVector, including null, is unequal.
       CVector A = obj as CVector;
       return ((A != null) && (this == A));
   }

    /// <summary>
    /// Returns the dot product between two complex vectors.
    /// </summary>
    /// <param name="vector">The complex vectors to multiplicate and to sum.</param>
    /// <returns>The computed complex dot product.</returns>
    /// <exception cref="SizeMismatchException">Vectors are not the same dimension.
    /// </exception>
    public Complex DotProduct(CVector vector)
    {
        // Delegates to the static overload, with this vector as the first operand.
        return DotProduct(this, vector);
    }

  /// <summary>Computes the euclidean norm of a given complex vector.</summary>
  /// <returns>The computed complex euclidea norm.</returns>
  public unsafe double Norm()
  {
      // Euclidean length over all elements with unit stride.
      return NativeMath.cblas_dznrm2(mCells, nativeData, 1);
  }

  /// <summary>
  /// Computes the absolute values sum of a given complex vector.
  /// </summary>
  /// <returns>The computed complex absolute values sum.</returns>
  public unsafe double AbsSum()
  {
      // Uses the BLAS dzasum sum, which adds |re|+|im| for each element rather than the modulus.
      // For 3+4i it adds 7, not 5.
      return NativeMath.cblas_dzasum(mCells, nativeData, 1);
  }

/// <summary>
/// Gets a <see cref="Vector"/> containing the real part of the complex vector elements as is.
/// </summary>
/// <returns>A vector containing the real part of the complex vector elements.</returns>
/// <seealso cref="Vector.ToCVector()"/>.
public unsafe Vector Real()
{
    // The result has the same length and holds only the real parts.
    Vector v = new Vector(mCells);
    // Stride 2 over the interleaved doubles picks the real parts, from offsets 0, 2, 4 and so on.
    NativeMath.cblas_dcopy(mCells, (double *)nativeData, 2, v.Data, 1);
    return v;
}

/// <summary>
/// Returns a complex matrix that is a copy of current complex vector with a single column.
/// </summary>
/// <returns>
/// A complex matrix with a single column which contains the same data as current complex vector.
/// </returns>
public unsafe CMatrix ToCMatrix()
{
    // Builds a Length-by-1 matrix from the native data.
    return new CMatrix(this.nativeData, mCells, 1);
}

    #region General Overrides

  /// <summary>
  /// Creates an exact copy of the current <see cref="CVector"/>.
  /// </summary>
  /// <returns>An exact copy of the current complex  <see cref="CVector"/>.</returns>
  public virtual unsafe CVector Clone()
  {
        // Step 1 makes the step constructor allocate a new block and copy every element.
        return new CVector(nativeData, mCells, 1);
  }

   /// <summary>
   /// Returns a textual representation of the <see cref="CVector"/>.
   /// </summary>
   /// <returns>A string containing the vector element with <c>3</c> decimals precision.</returns>
   /// <exception cref="FormatException">Invalid format string, if the argument is not format specifier.</exception>
   /// <seealso cref="CVector.ToString(String)"/>
   /// <seealso cref="CVector.ToString(String,String)"/>
   /// <seealso cref="CVector.ToString(String,String,String,String,String)"/>
   /// <seealso cref="CVector.ToString(IFormatProvider,String)"/>
   /// <seealso cref="CVector.ToString(IFormatProvider,String,String,String,String,String)"/>
   public override string ToString()
   {
        // The default vector text uses F3 and one "| ... |" line, followed by a newline.
        return ToString(System.Globalization.CultureInfo.CurrentCulture, "F3", " ",
                        "| ", " |", "\n");
    }

   /// <summary>
   /// Returns a textual representation of the <see cref="CVector"/> with element format specifier
   /// as parameter.
   /// </summary>
   /// <param name="format">The element format specifier.</param>
   /// <returns>A string containing the vector element accordingly with the format options specified.</returns>
   /// <exception cref="FormatException">Invalid format string, if the argument is not format specifier.</exception>
   /// <seealso cref="CVector.ToString()"/>
   /// <seealso cref="CVector.ToString(String,String)"/>
   /// <seealso cref="CVector.ToString(String,String,String,String,String)"/>
   /// <seealso cref="CVector.ToString(IFormatProvider,String)"/>
   /// <seealso cref="CVector.ToString(IFormatProvider,String,String,String,String,String)"/>
   /// <seealso href="ms-help://MS.NETFrameworkSDKv1.1/cpguide/html/cpconformattingoverview.htm"/>
   public string ToString(string format)
   {
       // Only the element format changes; the borders and end string keep their defaults.
       return ToString(System.Globalization.CultureInfo.CurrentCulture, format, " ",
                        "| ", " |", "\n");
   }

  /// <summary>
  /// Returns a textual representation of the <see cref="CVector"/> with element format
  /// specifier and separator as parameter.
  /// </summary>
  /// <param name="format">The elements string format.</param>
  /// <param name="separator">Vector elements separator string.</param>
   /// <returns>
   /// A String that represents the <see cref="CVector"/> with the element format
   /// specifier and the cell separator specified.
   /// </returns>
   /// <exception cref="FormatException">Invalid format string, if the argument is not format specifier.</exception>
   /// <seealso cref="CVector.ToString()"/>
   /// <seealso cref="CVector.ToString(String)"/>
   /// <seealso cref="CVector.ToString(String,String,String,String,String)"/>
   /// <seealso cref="CVector.ToString(IFormatProvider,String)"/>
   /// <seealso cref="CVector.ToString(IFormatProvider,String,String,String,String,String)"/>
   /// <seealso href="ms-help://MS.NETFrameworkSDKv1.1/cpguide/html/cpconformattingoverview.htm"/>
  public string ToString(string format, string separator)
  {
        // Only the separator changes; the borders and end string keep their defaults.
        return ToString(System.Globalization.CultureInfo.CurrentCulture, format,
                        separator, "| ", " |", "\n");
  }

  /// <summary>
  /// Returns a textual representation of the <see cref="CVector"/> with element format
  /// specifier and separator as parameter.
  /// </summary>
  /// <param name="format">The elements format string.</param>
  /// <param name="separator">Vector elements separator string.</param>
   /// <param name="leftBorder">A left image border use on first element of the vector.</param>
   /// <param name="rightBorder">A right image border used on the last element of the vector.</param>
   /// <param name="endVector">The ending string for the vector.</param>
   /// <returns>
   /// A string that represents the <see cref="CVector"/> with the element format
   /// specifier and the cell separator specified.
   /// </returns>
   /// <exception cref="FormatException">Invalid format string, if the argument is not format specifier.</exception>
   /// <exception cref="NullReferenceException">Range vector is <see langword="null"/>.</exception>
   /// <seealso cref="CVector.ToString()"/>
   /// <seealso cref="CVector.ToString(String)"/>
   /// <seealso cref="CVector.ToString(String,String)"/>
   /// <seealso cref="CVector.ToString(IFormatProvider,String)"/>
   /// <seealso cref="CVector.ToString(IFormatProvider,String,String,String,String,String)"/>
   /// <seealso href="ms-help://MS.NETFrameworkSDKv1.1/cpguide/html/cpconformattingoverview.htm"/>
   public string ToString(string format, string separator,
                           string leftBorder, string rightBorder, string endVector)
   {
        // Uses the current culture for number formatting.
        return ToString(System.Globalization.CultureInfo.CurrentCulture,
                     format, separator, leftBorder, rightBorder, endVector);
  }

  /// <summary>
  /// Returns a textual representation of the <see cref="CVector"/> with element format
  /// as parameter.
  /// </summary>
  /// <param name="provider">Format provider to user with the vector elements.</param>
  /// <param name="format">The elements format string.</param>
   /// <returns>
   /// A string that represents the <see cref="CVector"/> with the element ormat
   /// specifier specified.
   /// </returns>
   /// <exception cref="FormatException">Invalid format string, if the argument is not format specifier.</exception>
   /// <exception cref="NullReferenceException">Range vector is <see langword="null"/>.</exception>
   /// <seealso cref="CVector.ToString()"/>
   /// <seealso cref="CVector.ToString(String)"/>
   /// <seealso cref="CVector.ToString(String,String)"/>
   /// <seealso cref="CVector.ToString(String,String,String,String,String)"/>
   /// <seealso cref="CVector.ToString(IFormatProvider,String,String,String,String,String)"/>
   public string ToString(IFormatProvider provider, string format)
   {
        // Uses the caller's provider with the default separator and borders.
        return ToString(provider, format, " ", "| ", " |", "\n");
   }

    /// <summary>
    /// Fills an <see cref="CVector"/> with random numbers.
    /// </summary>
    /// <seealso cref="CVector.FillRandom(double, double)"/>
    /// <seealso cref="CVector.FillRandom(double, double, int)"/>
    /// <seealso cref="CVector.RandomSeed"/>
    /// <seealso cref="CVector.RandomInit()"/>
    /// <seealso cref="CVector.RandomInit(int)"/>
    /// <seealso cref="Function.Rnd()"/>
    public void FillRandom()
    {
         // The default range is 0 to 10, with the third argument 0.
         FillRandom(0, 10, 0);
    }

     /// <summary>
     /// Fills the <see cref="CVector"/> with random numbers in a specified range.
     /// </summary>
     /// <param name="lowerBound">The lower random number limit.</param>
     /// <param name="upperBound">The upper random number limit.</param>
     /// <seealso cref="CVector.FillRandom()"/>
     /// <seealso cref="CVector.FillRandom(double, double, int)"/>
     /// <seealso cref="CVector.RandomSeed"/>
     /// <seealso cref="CVector.RandomInit()"/>
     /// <seealso cref="CVector.RandomInit(int)"/>
     /// <seealso cref="Function.Rnd()"/>
     public void FillRandom(double lowerBound, double upperBound)
     {
          // Uses the caller's range, with the third argument fixed at 0.
          FillRandom(lowerBound, upperBound, 0);
     }

     #endregion

    #endregion
    #region Storage and Arithmetic

    /// <summary>
    /// Allocates a vector of the given length with every element zero.
    /// </summary>
    public unsafe CVector(int length)
    {
        if (length > NmlConfiguration.MaxSize)
            throw new InvalidSizeException();
        mCells = length;
        nativeData = NativeMath._malloc_Complex((ulong)length);
    }

    /// <summary>
    /// Copies a complex array; an empty array is rejected.
    /// </summary>
    public unsafe CVector(Complex[] array) : this(array.Length)
    {
        if (mCells == 0)
            throw new InvalidSizeException();
        for (int i = 0; i < mCells; i++)
            nativeData[i] = array[i];
    }

    /// <summary>
    /// Deserializes through the size-checked constructor.
    /// </summary>
    protected unsafe CVector(SerializationInfo info, StreamingContext context)
        : this(((double[])info.GetValue("data", typeof(double[]))).Length / 2)
    {
        double[] data = (double[])info.GetValue("data", typeof(double[]));
        System.Runtime.InteropServices.Marshal.Copy(data, 0, new IntPtr(nativeData), 2 * mCells);
    }

    public unsafe void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        double[] data = new double[2 * mCells];
        System.Runtime.InteropServices.Marshal.Copy(new IntPtr(nativeData), data, 0, 2 * mCells);
        info.AddValue("data", data);
    }

    /// <summary>
    /// Moves the vector into a new block of the given length; the leading values are kept and new
    /// elements are zero.
    /// </summary>
    private unsafe void Resize(int length)
    {
        if (length > NmlConfiguration.MaxSize)
            throw new InvalidSizeException();
        _NML_Complex* data = NativeMath._malloc_Complex((ulong)length);
        NativeMath.cblas_zcopy(Math.Min(length, mCells), nativeData, 1, data, 1);
        NativeMath._free_mem_int(nativeData);
        nativeData = data;
        mCells = length;
    }

    public unsafe Complex[] ToArray()
    {
        Complex[] array = new Complex[mCells];
        for (int i = 0; i < mCells; i++)
            array[i] = nativeData[i];
        return array;
    }

    private static unsafe CVector Map(CVector x, ComplexFunction1Cmp function)
    {
        CVector z = new CVector(x.mCells);
        for (int i = 0; i < x.mCells; i++)
            z.nativeData[i] = function(x.nativeData[i]);
        return z;
    }

    private static unsafe CVector Map(CVector x, CVector y, ComplexFunction2Cmp function)
    {
        if (x.mCells != y.mCells)
            throw new SizeMismatchException("Vectors are not the same dimension.");
        CVector z = new CVector(x.mCells);
        for (int i = 0; i < x.mCells; i++)
            z.nativeData[i] = function(x.nativeData[i], y.nativeData[i]);
        return z;
    }

    public static CVector operator +(CVector x, Complex alpha)
    {
        return Map(x, a => a + alpha);
    }

    public static CVector operator +(CVector x, CVector y)
    {
        return Map(x, y, (a, b) => a + b);
    }

    public static CVector operator -(Complex alpha, CVector x)
    {
        return Map(x, a => alpha - a);
    }

    public static CVector operator -(CVector x, Complex alpha)
    {
        return Map(x, a => a - alpha);
    }

    public static CVector operator -(CVector x, CVector y)
    {
        return Map(x, y, (a, b) => a - b);
    }

    public static CVector operator *(CVector x, Complex alpha)
    {
        return Map(x, a => a * alpha);
    }

    public static CVector operator *(CVector x, CVector y)
    {
        return Map(x, y, (a, b) => a * b);
    }

    public static CVector operator /(Complex alpha, CVector x)
    {
        return Map(x, a => alpha / a);
    }

    public static CVector operator /(CVector x, Complex alpha)
    {
        return Map(x, a => a / alpha);
    }

    public static CVector operator /(CVector x, CVector y)
    {
        return Map(x, y, (a, b) => a / b);
    }

    /// <summary>
    /// Equal when both are null, or both have the same length and the same values.
    /// </summary>
    public static unsafe bool operator ==(CVector x, CVector y)
    {
        if (ReferenceEquals(x, y))
            return true;
        if (ReferenceEquals(x, null) || ReferenceEquals(y, null) || x.mCells != y.mCells)
            return false;
        for (int i = 0; i < x.mCells; i++)
            if (x.nativeData[i].re != y.nativeData[i].re || x.nativeData[i].im != y.nativeData[i].im)
                return false;
        return true;
    }

    public override int GetHashCode()
    {
        return mCells;
    }

    /// <summary>
    /// The sum of the element products, without conjugation.
    /// </summary>
    public static unsafe Complex DotProduct(CVector x, CVector y)
    {
        if (x.mCells != y.mCells)
            throw new SizeMismatchException("Vectors are not the same dimension.");
        Complex sum = Complex.Zero;
        for (int i = 0; i < x.mCells; i++)
            sum += (Complex)x.nativeData[i] * y.nativeData[i];
        return sum;
    }

    /// <summary>
    /// Writes the vector on one line, its cells as CMatrix writes them.
    /// </summary>
    public unsafe string ToString(IFormatProvider provider, string format, string separator,
                                  string leftBorder, string rightBorder, string endVector)
    {
        return CMatrix.Format(nativeData, 1, mCells, provider, format, separator, leftBorder, rightBorder,
                              rightBorder + endVector);
    }

    /// <summary>
    /// Fills real and imaginary parts with uniform random numbers from lowerBound up to
    /// upperBound. A seed of 0 draws from the library's shared generator.
    /// </summary>
    public unsafe void FillRandom(double lowerBound, double upperBound, int seed)
    {
        CMatrix.Fill(nativeData, mCells, lowerBound, upperBound, seed);
    }

    #endregion

    #region IDisposable Implementation
    /// <summary>
    /// Releases all resources used by this <see cref="CVector"/>.
    /// </summary>
    protected virtual unsafe void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Frees only once, even if Dispose is called repeatedly.
            if (!_disposed)
            {
	        // The pointer is nulled after freeing, so it never keeps a released address.
	        NativeMath._free_mem_int(nativeData); nativeData = null;
            }
            _disposed = true;
        }
        else
        {
            // The finalizer path frees native memory without setting the flag.
            DisposeNotManaged();
        }
    }

    /// <summary>
    /// Releases all the resources used by the current <see cref="CVector"/>.
    /// </summary>
    public void Dispose()
    {
         Dispose(true);
         // The native block is already released, so finalization is skipped.
         GC.SuppressFinalize(this);
    }
    #endregion
}
}
