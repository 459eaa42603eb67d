using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace VALMEBEX.Tests
{
    /// <summary>
    /// Records the callbacks of one request in the order they came, and waits for OnComplete.
    /// </summary>
    public class Callbacks
    {
        public readonly List<object> Calls = new List<object>();
        public readonly ManualResetEventSlim Completed = new ManualResetEventSlim();

        public void Add(object args)
        {
            lock (Calls)
            {
                Calls.Add(args);
            }
        }

        public void Complete(object args)
        {
            Add(args);
            Completed.Set();
        }

        public List<object> Wait()
        {
            Assert.True(Completed.Wait(5000));
            return Calls;
        }
    }
}
