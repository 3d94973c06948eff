/*
 * Process-wide settings: a lazily created singleton holding a shared license object, plus a
 * running total kept through AddTotal and SubtractTotal. FreeBuffers, the thread-count calls and
 * DynamicThreads forward straight to NativeMath without touching the singleton.
 */
using System;
using System.Threading;
using System.Runtime.ExceptionServices;
using Zenvatra.MatrixLibrary.Licensing;

namespace Zenvatra.MatrixLibrary
{
    public class NmlConfiguration : IDisposable
    {
        static long _totalMemory = 0;
        static NMLicense _nml = null;
        static NmlConfiguration _instance = null;

        private NmlConfiguration()
        {
            // _nml is static, so it is only created when no earlier instance has set it.
            if (_nml == null)
                _nml = new NMLicense();
        }

        void disposeInstance1()
        {
            NativeMath.MKL_FreeBuffers();
        }

        private void disposeInstance2()
        {
            // Dropping the shared license reference lets a later constructor create a new one.
            _nml = null;
            NativeMath.MKL_FreeBuffers();
        }

        private int MaxSizeEx
        {
            get { return Int32.MaxValue; }
        }

        internal static int MaxSize
        {
            get
            {
                // Reading Instance forces the singleton, and with it the license object, to exist
                // before the limit is returned.
                NmlConfiguration instance = Instance;
                return Int32.MaxValue;
            }
        }

        internal static NmlConfiguration Instance
        {
            get
            {
                if (_instance == null)
                {
                    Monitor.Enter(LocObject.Default);
                    try
                    {
                        // Rechecked under the lock so that a thread that waited on it reuses the
                        // instance another thread created.
                        if (_instance == null)
                            _instance = new NmlConfiguration();
                    }
                    finally
                    {
                        Monitor.Exit(LocObject.Default);
                    }
                }
                return _instance;
            }
        }

        internal static void AddTotal(long size)
        {
            // Interlocked keeps concurrent adds and subtracts from different threads from losing
            // updates.
            Interlocked.Add(ref _totalMemory, size);
        }

        internal static void SubtractTotal(long size)
        {
            Interlocked.Add(ref _totalMemory, -size);
        }

        public static void FreeBuffers()
        {
            NativeMath.MKL_FreeBuffers();
        }

        public static int GetMaxThreads()
        {
            return NativeMath.MKL_Get_Max_Threads();
        }
        public static void SetNumThreads(int threads)
        {
            NativeMath.MKL_Set_Num_Threads(threads);
        }

        public static bool DynamicThreads
        {
            // Any native value other than 1 reads as false.
            get { return NativeMath.MKL_Get_Dynamic() == 1; }
            set { NativeMath.MKL_Set_Dynamic((value) ? (1) : (0)); }
        }

        public static long TotalMemory
        {
            get { return _totalMemory; }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool a)
        {
            // The disposing path also clears the license; both paths free native buffers.
            if (a)
                this.disposeInstance2();
            else
            {
                this.disposeInstance1();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
