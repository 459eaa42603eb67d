/*
 * Checks the keyed dynamic-value store on Dynamic, using UdpReceiveArgs as the concrete type. Also
 * checks that CallbackState passes its state to its callback and does nothing when that callback
 * is null.
 */
using System.Collections.Generic;
using Xunit;

namespace VALMEBEX.Tests
{
    public class DynamicTests
    {
        [Fact]
        public void SetGetOverwriteUnset()
        {
            Dynamic dynamic = new UdpReceiveArgs(null);

            Assert.Null(dynamic.GetDynamicValue("key"));
            // A second set on the same key replaces the value rather than adding a second one.
            dynamic.SetDynamicValue("key", 1);
            dynamic.SetDynamicValue("key", 2);
            Assert.Equal(2, dynamic.GetDynamicValue("key"));
            // Unset reports whether the key was present: true the first time, false once it is
            // gone.
            Assert.True(dynamic.UnsetDynamicValue("key"));
            Assert.False(dynamic.UnsetDynamicValue("key"));
            Assert.Null(dynamic.GetDynamicValue("key"));

            // Assigning null does not leave the property null; reading it afterwards yields an
            // empty collection.
            dynamic.DynamicProperties = null;
            Assert.Empty(dynamic.DynamicProperties);
        }

        [Fact]
        public void CallbackStateExecuteCallsCallbackWithState()
        {
            List<object> calls = new List<object>();
            new CallbackState(state => calls.Add(state), "state").Execute();
            // A null callback makes Execute a no-op rather than an exception, so calls gains only
            // "state".
            new CallbackState(null, "ignored").Execute();

            Assert.Equal(new object[] { "state" }, calls);
        }
    }
}
