/*
 * Times a block of code from construction until Dispose, normally through a using statement, and
 * logs the operation name when the block is slow.
 */
using System.Diagnostics;

namespace ValneMex
{
    public class SlowCallLogger : System.IDisposable
    {
        Stopwatch mStopwatch = new Stopwatch();
        string mOperation;
        const long kSlowCallTimeLimitMs = 1000;

        public SlowCallLogger(string operation)
        {
            mOperation = operation;
            mStopwatch.Start();
        }

        public void Dispose()
        {
            mStopwatch.Stop();
            // The comparison is strict: 1000 ms is not logged, but 1001 ms is.
            if (mStopwatch.ElapsedMilliseconds > kSlowCallTimeLimitMs)
                Log.Debug(string.Format("{0} took {1}ms", mOperation, mStopwatch.ElapsedMilliseconds));
        }
    }
}
