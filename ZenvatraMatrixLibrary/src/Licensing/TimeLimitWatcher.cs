/*
 * Runs a background thread that polls a LicenseTimeLimit and raises LimitReached once the value
 * from its b() exceeds the value from its a(). The constructor starts that thread at once and
 * hooks the app domain's unload and process-exit events, which then call timeLimit.b() when their
 * checks allow. The time properties turn the same a() and b() values into TimeSpans of seconds.
 * Stop sets a flag that both loops in Run check.
 */
using System.Threading;
using System;

namespace Zenvatra.MatrixLibrary.Licensing
{
    /// <summary>
    /// Represents a class that enforces time limits upon an assembly.
    /// </summary>
    internal sealed class TimeLimitWatcher
    {
        private Thread thread;
        /// <summary>
        /// Written by Stop and read by Run on the background thread between sleeps, so a stop can
        /// take up to one full sleep of 60 seconds to take effect.
        /// </summary>
        private bool stopped;
        private EventHandler limitReached;
        private LicenseTimeLimit timeLimit;

        /// <summary>
        /// Occurs when the time limit has been exceeded.
        /// </summary>
        public event EventHandler LimitReached
        {
            // Swaps in the combined delegate with CompareExchange and retries if another thread
            // changed limitReached between the read and the swap, so concurrent subscriptions are
            // kept without a lock.
            add
            {
                EventHandler original;
                EventHandler value2 = this.limitReached;
                do
                {
                    original = value2;
                    EventHandler value3 = (EventHandler)Delegate.Combine(original, value);
                    value2 = Interlocked.CompareExchange<EventHandler>(ref this.limitReached, value3, original);
                }
                while (value2 != original);
            }
            // Uses the same compare-and-retry loop as add, with Delegate.Remove in place of
            // Combine.
            remove
            {
                EventHandler original;
                EventHandler value2 = this.limitReached;
                do
                {
                    original = value2;
                    EventHandler value3 = (EventHandler)Delegate.Remove(original, value);
                    value2 = Interlocked.CompareExchange<EventHandler>(ref this.limitReached, value3, original);
                }
                while (value2 != original);
            }
        }

        private void OnLimitReached(EventArgs e)
        {
            if (this.limitReached != null)
            {
                this.limitReached(this, e);
            }
        }

        internal TimeLimitWatcher(LicenseTimeLimit limit)
        {
            this.timeLimit = limit;

            this.thread = new Thread(new ThreadStart(Run));
            // A background thread does not keep the process alive once the foreground threads end.
            this.thread.IsBackground = true;
            this.thread.Start();
            AppDomain.CurrentDomain.DomainUnload += new EventHandler(this.OnDomainUnload);
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(this.OnProcessExit);
        }

        /// <summary>
        /// Unlike OnDomainUnload, this also requires timeLimit.A() before it calls timeLimit.b().
        /// </summary>
        private void OnProcessExit(object sender, EventArgs e)
        {
            if (!((LicenseLimit)timeLimit).b() && timeLimit.A())
            {
                timeLimit.b();
            }
        }

        private void OnDomainUnload(object sender, EventArgs e)
        {
            if (!((LicenseLimit)timeLimit).b())
            {
                timeLimit.b();
            }
        }

        /// <summary>
        /// Gets the time limit associated with the library.
        /// </summary>
        public LicenseTimeLimit TimeLimit
        {
            get
            {
                return this.timeLimit;
            }
            internal set
            {
                this.timeLimit = value;
            }
        }

        /// <summary>
        /// Gets the remaining time associated with the library.
        /// </summary>
        public System.TimeSpan RemainingTime
        {
            get
            {
                // In the unlimited case the result is a() seconds, whatever b() returns.
                if (timeLimit.A() == LicenseRenewal.Unlimited)
                {
                    return System.TimeSpan.FromSeconds((double)timeLimit.a());
                }
                else
                {
                    // Clamped at zero: with a() of 3600 and b() of 4000, Max(0, -400) gives a zero
                    // TimeSpan.
                    return System.TimeSpan.FromSeconds((double)Math.Max(0, timeLimit.a() - timeLimit.b()));
                }
            }
        }

        /// <summary>
        /// Gets the total time limit.
        /// </summary>
        public System.TimeSpan TotalTime
        {
            get
            {
                return System.TimeSpan.FromSeconds((double)timeLimit.a());
            }
        }

        /// <summary>
        /// Gets the elapsed time.
        /// </summary>
        public System.TimeSpan ElapsedTime
        {
            get
            {
                return System.TimeSpan.FromSeconds((double)timeLimit.b());
            }
        }

        private void Run()
        {
            while (!this.stopped)
            {
                // Polls once a second until A() holds or the watcher is stopped.
                while (!this.stopped && !timeLimit.A())
                {
                    Thread.Sleep(1000);
                }

                // Locks the timeLimit object itself and waits up to 60000 ms for any other holder
                // of that lock.
                if (Monitor.TryEnter(timeLimit, 60000))
                {
                    try
                    {
                        int elapsed = timeLimit.b();
                        if (elapsed > timeLimit.a())
                        {
                            this.OnLimitReached(EventArgs.Empty);
                            // Returning ends the thread, so this branch raises the event only
                            // once.
                            return;
                        }
                    }
                    finally
                    {
                        Monitor.Exit(timeLimit);
                    }

                    // When A() is below 600, the loop checks every second; otherwise it checks
                    // every minute.
                    if (timeLimit.A() < 600)
                    {
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        Thread.Sleep(60000);
                    }
                }
                else
                {
                    // No return follows, so the loop goes on and can raise the event again on
                    // later failed attempts.
                    this.OnLimitReached(EventArgs.Empty);
                }
            }
        }

        internal void Stop()
        {
            // The flag is set only when Guard.IsCalledFromCallingAssembly returns true; otherwise
            // Stop does nothing.
            if (Guard.IsCalledFromCallingAssembly())
            {
                this.stopped = true;
            }
        }
    }
}
