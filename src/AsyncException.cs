/*
 * Rethrows ex, wrapped as the inner exception, on a thread-pool thread, where it goes unhandled
 * instead of reaching the caller.
 */
using System;
using System.Threading;

namespace VALMEBEX
{
    public class AsyncException
    {
        public static void AsyncThrow(Exception ex)
        {
            ThreadPool.QueueUserWorkItem(unused =>
            {
                throw new Exception("User-supplied callback exception was unhandled.", ex);
            });
        }
    }
}
