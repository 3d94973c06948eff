/*
 * Hands out System.Random generators: a shared one created on first use with a fixed seed, or a
 * new one for each nonzero seed. There is no unmanaged state, so Dispose does nothing here.
 */
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System.Security;
using System;

namespace Zenvatra.MatrixLibrary
{
    internal class RandomServer : IDisposable
    {
        static Random mRandom;
        public RandomServer()
        {
            if (mRandom == null)
                mRandom = new Random(17);
        }

        void dispose1()
        {
        }

        public static Random GetRandom()
        {
            if (mRandom == null)
                mRandom = new Random(17);
            return mRandom;
        }

        /// <summary>
        /// The shared generator for seed 0, otherwise a new generator started from the seed.
        /// </summary>
        internal static Random GetRandom(int seed)
        {
            // Seed 0 shares and advances the common sequence; two GetRandom(5) calls give separate
            // generators with identical sequences.
            return (seed == 0) ? GetRandom() : new Random(seed);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
