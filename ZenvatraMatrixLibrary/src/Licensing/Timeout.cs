/*
 * Measures a millisecond budget from the moment of construction using DateTime.Now. A duration of
 * -1 means no limit: Remaining stays -1, which WaitOne treats as infinite, and HasExpired stays
 * false.
 */
namespace Zenvatra.MatrixLibrary.Licensing
{
    using System;

    internal sealed class Timeout
    {
        private DateTime start;
        private int duration;

        public Timeout(int timeout)
        {
            this.duration = timeout;
            this.start = DateTime.Now;
        }

        public bool HasExpired
        {
            get
            {
                if (this.duration != -1)
                {
                    return (this.Remaining == 0);
                }
                return false;
            }
        }

        public int Remaining
        {
            get
            {
                DateTime now;
                TimeSpan span;
                int num;
                if (this.duration == -1)
                {
                    return -1;
                }
                now = DateTime.Now;
                span = now - this.start;
                // Example: a duration of 5000 with 1200 ms elapsed gives 3800. Past the limit it
                // clamps to 0, the value HasExpired tests.
                num = this.duration - ((int) span.TotalMilliseconds);
                if (num >= 0)
                {
                    return num;
                }
                return 0;
            }
        }
    }
}
