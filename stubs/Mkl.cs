// Stand-in for the vendor math library's service calls (MKL_*), which can't be had here.
// The thread count goes on to OpenBLAS; OpenBLAS has no dynamic-thread switch and no buffer
// pool, so the dynamic flag is only kept here and there is nothing to free.
using System.Runtime.InteropServices;

namespace Zenvatra.MatrixLibrary
{
    internal static partial class NativeMath
    {
        private static int dynamicThreads = 1;

        [DllImport(Blas)] private static extern int openblas_get_num_threads();
        [DllImport(Blas)] private static extern void openblas_set_num_threads(int threads);

        internal static void MKL_FreeBuffers()
        {
        }

        internal static int MKL_Get_Max_Threads()
        {
            return openblas_get_num_threads();
        }

        internal static void MKL_Set_Num_Threads(int threads)
        {
            openblas_set_num_threads(threads);
        }

        internal static int MKL_Get_Dynamic()
        {
            return dynamicThreads;
        }

        internal static void MKL_Set_Dynamic(int flag)
        {
            dynamicThreads = flag;
        }
    }
}
