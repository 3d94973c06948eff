using System;
using System.Runtime.Serialization;

namespace Zenvatra.MatrixLibrary
{
    /// <summary>
    /// Represents an exception causes when a matrix operation fails.
    /// </summary>
    [Serializable()]
    public class MatrixException : Exception, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixException"/> class.
        /// </summary>
        /// <param name="message">A description of the issue.</param>
        /// <param name="innerException">The exception being caught.</param>
        public MatrixException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixException"/> class.
        /// </summary>
        /// <param name="message">A description of the issue.</param>
        public MatrixException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixException"/> class without
        /// a message.
        /// </summary>
        public MatrixException() : base() { }

        /// <summary>
        /// This is an internal constructor.
        /// </summary>
        /// <param name="info">Maintains information about serialized object.</param>
        /// <param name="context">Contains internal information about serialization process.</param>
        protected MatrixException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Releases all resources of the current <see cref="MatrixException"/> instance.
        /// </summary>
        /// <param name="disposing">true to release both unmanaged and managed resources, false to 
        /// release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Releases all resources used by this <see cref="MatrixException"/> instance.
        /// </summary>
        public void Dispose()
        {
             // Nothing is released here, but the finalizer is still suppressed, so derived types
             // that add a finalizer rely on this call.
             Dispose(true);
             GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Represents an exception caused by an operation on a singular matrix.
    /// <seealso cref="Matrix.IsSingular"/>
    /// <seealso cref="CMatrix.IsSingular"/>
    /// </summary>
    /// <remarks>This exception mainly occurs with decomposition function or solver function
    /// specially for <see cref="LU"/> and <see cref="ComplexLuFactorization"/> function. Many operations cannot
    /// be performed on singular matrix.</remarks>
    [Serializable()]
    public class SingularMatrixException : MatrixException
    {
        /// <summary>
        /// Passes the message and the caught exception unchanged to MatrixException.
        /// </summary>
        public SingularMatrixException(string message, Exception innerException):
            base(message, innerException)
        {}
        public SingularMatrixException(string message) :base(message){}

        /// <summary>
        /// Initialize a new instance of the <see cref="SingularMatrixException"/> class
        /// with default message assigned to the exception.
        /// </summary>
        public SingularMatrixException() : base("This operation requires a non-singular matrix.") { }

        /// <summary>
        /// This is an internal constructor.
        /// </summary>
        /// <param name="info">Maintains information about serialized object.</param>
        /// <param name="context">Contains internal information about serialization process.</param>
        protected SingularMatrixException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Releases all resources of the current <see cref="SingularMatrixException"/> instance.
        /// </summary>
        /// <param name="disposing">true to release both unmanaged and managed resources, false to 
        /// release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Both paths end in the base Dispose. The disposing path hands it true explicitly, and
            // the other path forwards false.
            if (disposing)
            {
                // The try block is empty. Any release code added to it later still lets the base
                // call in the finally block run, even if that code throws.
                try
                {
                }
                finally
                {
                    // Runs last, so the base class releases its state after this level is done.
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Represents an exception caused by an attempt of access in a not existent row or column.
    /// </summary>
    [Serializable()]
    public class IndexOutOfBoundsException : MatrixException
    {
        /// <summary>
        /// Passes the message and the caught exception unchanged to MatrixException.
        /// </summary>
        public IndexOutOfBoundsException(string message, Exception innerException) :
            base(message, innerException) { }
        public IndexOutOfBoundsException(string message) : base(message) { }

        /// <summary>
        /// Initialize a new instance of the <see cref="IndexOutOfBoundsException"/> class
        /// with default message assigned to the exception.
        /// </summary>
        public IndexOutOfBoundsException() : base("Row or column index exceeds matrix size.") { }

        /// <summary>
        /// This is an internal constructor.
        /// </summary>
        /// <param name="info">Maintains information about serialized object.</param>
        /// <param name="context">Contains internal information about serialization process.</param>
        protected IndexOutOfBoundsException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Releases all resources of the current <see cref="IndexOutOfBoundsException"/> instance.
        /// </summary>
        /// <param name="disposing">true to release both unmanaged and managed resources, false to 
        /// release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Same pattern as the other matrix exceptions: the base Dispose runs on both paths.
            if (disposing)
            {
                // Empty try block. The finally block keeps the base Dispose reachable if release
                // code added here throws.
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Represents an exception occourres on a binary operation when the two matrix
    /// have different size and can't procede.
    /// </summary>
    [Serializable()]
    public class SizeMismatchException : MatrixException
    {
        /// <summary>
        /// Passes the message and the caught exception unchanged to MatrixException.
        /// </summary>
        public SizeMismatchException(string message, Exception innerException) :
            base(message, innerException) { }
        public SizeMismatchException(string message) : base(message) { }

        /// <summary>
        /// Initialize a new instance of the <see cref="SizeMismatchException"/> class
        /// with default message assigned to the exception.
        /// </summary>
        public SizeMismatchException() : base("Matrix sizes do not match.") { }

        /// <summary>
        /// This is an internal constructor.
        /// </summary>
        /// <param name="info">Maintains information about serialized object.</param>
        /// <param name="context">Contains internal information about serialization process.</param>
        protected SizeMismatchException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Releases all resources of the current <see cref="SizeMismatchException"/> instance.
        /// </summary>
        /// <param name="disposing">true to release both unmanaged and managed resources, false to 
        /// release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Same pattern as the other matrix exceptions: the base Dispose runs on both paths.
            if (disposing)
            {
                // Empty try block. The finally block keeps the base Dispose reachable if release
                // code added here throws.
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Represents an exception caused by an invalid size on elements matrix, specially
    /// given in input to an initialization function.
    /// </summary>
    [Serializable()]
    public class InvalidSizeException : MatrixException
    {
        /// <summary>
        /// Passes the message and the caught exception unchanged to MatrixException.
        /// </summary>
        public InvalidSizeException(string message, Exception innerException) :
            base(message, innerException) { }
        public InvalidSizeException(string message) : base(message) { }

        /// <summary>
        /// Initialize a new instance of the <see cref="InvalidSizeException"/> class
        /// with default message assigned to the exception.
        /// </summary>
        public InvalidSizeException() : base("Invalid number of rows or columns.") { }
        
        /// <summary>
        /// This is an internal constructor.
        /// </summary>
        /// <param name="info">Maintains information about serialized object.</param>
        /// <param name="context">Contains internal information about serialization process.</param>
        protected InvalidSizeException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Releases all resources of the current <see cref="InvalidSizeException"/> instance.
        /// </summary>
        /// <param name="disposing">true to release both unmanaged and managed resources, false to 
        /// release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Same pattern as the other matrix exceptions: the base Dispose runs on both paths.
            if (disposing)
            {
                // Empty try block. The finally block keeps the base Dispose reachable if release
                // code added here throws.
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Represents an exception caused by using an non-square matrix in a square matrix operation.
    /// </summary>
    [Serializable()]
    public class NotSquareMatrixException : MatrixException
    {
        /// <summary>
        /// Passes the message and the caught exception unchanged to MatrixException.
        /// </summary>
        public NotSquareMatrixException(string message, Exception innerException) :
            base(message, innerException) { }
        public NotSquareMatrixException(string message) : base(message) { }

        /// <summary>
        /// Initialize a new instance of the <see cref="NotSquareMatrixException"/> class
        /// with a default message assigned to the exection.
        /// </summary>
        public NotSquareMatrixException() : base("Matrix is not square.") { }

        /// <summary>
        /// This is an internal constructor.
        /// </summary>
        /// <param name="info">Maintains information about serialized object.</param>
        /// <param name="context">Contains internal information about serialization process.</param>
        protected NotSquareMatrixException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Releases all resources of the current <see cref="NotSquareMatrixException"/> instance.
        /// </summary>
        /// <param name="disposing">true to release both unmanaged and managed resources, false to 
        /// release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Same pattern as the other matrix exceptions: the base Dispose runs on both paths.
            if (disposing)
            {
                // Empty try block. The finally block keeps the base Dispose reachable if release
                // code added here throws.
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Represents an exception caused by the lack of memory (or the indisponibility of
    /// the memory) to perform an operation.
    /// </summary>
    [Serializable()]
    public class NotEnoughMemoryException : MatrixException
    {
        /// <summary>
        /// Passes the message and the caught exception unchanged to MatrixException.
        /// </summary>
        public NotEnoughMemoryException(string message, Exception innerException) :
                base(message, innerException) { }
        public NotEnoughMemoryException(string message) : base(message) { }

        /// <summary>
        /// Initialize a new instance of the <see cref="NotEnoughMemoryException"/> class
        /// with default message assigned to the exception.
        /// </summary>
        public NotEnoughMemoryException() : base("There is not enough memory to continue the execution.") { }

        /// <summary>
        /// This is an internal constructor.
        /// </summary>
        /// <param name="info">Maintains information about serialized object.</param>
        /// <param name="context">Contains internal information about serialization process.</param>
        protected NotEnoughMemoryException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Releases all resources of the current <see cref="NotEnoughMemoryException"/> instance.
        /// </summary>
        /// <param name="disposing">true to release both unmanaged and managed resources, false to 
        /// release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Same pattern as the other matrix exceptions: the base Dispose runs on both paths.
            if (disposing)
            {
                // Empty try block. The finally block keeps the base Dispose reachable if release
                // code added here throws.
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Represents an exception caused by the incapacity to terminate an operation.
    /// </summary>
    /// <remarks>This exception may occour if an optimization function as failed to converge 
    /// to an optimal point of the matrix. As general an operation fails due to a bad input that
    /// has not been detected froom automatic libraries errors checking.</remarks>
    [Serializable()]
    public class OperationFailedException : MatrixException
    {
        /// <summary>
        /// Passes the message and the caught exception unchanged to MatrixException.
        /// </summary>
        public OperationFailedException(string message, Exception innerException) :
                base(message, innerException) { }
        public OperationFailedException(string message) : base(message) { }

        /// <summary>
        /// Initialize a new instance of the <see cref="OperationFailedException"/> class
        /// with default message assigned to the exception.
        /// </summary>
        public OperationFailedException() : base("Operation has failed to complete.") { }

        /// <summary>
        /// This is an internal constructor.
        /// </summary>
        /// <param name="info">Maintains information about serialized object.</param>
        /// <param name="context">Contains internal information about serialization process.</param>
        protected OperationFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Releases all resources of the current <see cref="OperationFailedException"/> instance.
        /// </summary>
        /// <param name="disposing">true to release both unmanaged and managed resources, false to 
        /// release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Same pattern as the other matrix exceptions: the base Dispose runs on both paths.
            if (disposing)
            {
                // Empty try block. The finally block keeps the base Dispose reachable if release
                // code added here throws.
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(disposing);
        }
    }
}
