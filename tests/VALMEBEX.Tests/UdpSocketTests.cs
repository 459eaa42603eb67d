/*
 * Exercises UdpSocket binding, blocking Send, SendAsync and ReceiveAsync over loopback. Each check
 * starts a receive and then sends a datagram to it, or closes the socket, while that receive is
 * still pending. The tests check the success, failure and complete callbacks and the state and
 * dynamic values they carry. They also check how exceptions thrown from a callback reach the
 * caller, and that binding a taken port is reported through addressInUse.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace VALMEBEX.Tests
{
    public class UdpSocketTests
    {
        private static UdpSocket BindLoopback()
        {
            UdpSocket socket = new UdpSocket(false);
            bool addressInUse;
            // Port 0 lets the system choose a free port; LocalPort then reports it.
            socket.Bind("127.0.0.1", 0, out addressInUse);
            Assert.False(addressInUse);
            return socket;
        }

        /// <summary>
        /// Starts one ReceiveAsync, runs whilePending, and returns the callbacks once OnComplete
        /// has come.
        /// </summary>
        private static List<object> Receive(UdpSocket socket, UdpReceiveArgs receiveArgs, SingleAction<UdpSocket> whilePending)
        {
            Callbacks callbacks = new Callbacks();
            receiveArgs.OnSuccess = callbacks.Add;
            receiveArgs.OnFailure = callbacks.Add;
            receiveArgs.OnComplete = callbacks.Complete;

            socket.ReceiveAsync(receiveArgs);
            // whilePending runs only after ReceiveAsync has started, so whatever it sends or
            // closes meets a receive that is already waiting.
            whilePending(socket);

            return callbacks.Wait();
        }

        [Fact]
        public void SendAndSendAsyncReachReceiveAsync()
        {
            UdpSocket receiver = BindLoopback();
            UdpSocket sender = BindLoopback();

            UdpReceiveArgs receiveArgs = new UdpReceiveArgs("receive state");
            receiveArgs.SetDynamicValue("key", "value");
            List<object> calls = Receive(receiver, receiveArgs, socket => sender.Send(new byte[] { 1, 2, 3 }, "127.0.0.1", receiver.LocalPort));

            Assert.Equal(2, calls.Count);
            UdpReceiveSuccessArgs received = Assert.IsType<UdpReceiveSuccessArgs>(calls[0]);
            Assert.Equal(new byte[] { 1, 2, 3 }, received.Buffer);
            Assert.Equal("127.0.0.1", received.RemoteIPAddress);
            // The sender is bound too, so the reported remote port equals the sender's own
            // LocalPort.
            Assert.Equal(sender.LocalPort, received.RemotePort);
            Assert.Equal("receive state", received.State);
            // The state object reaches both success and complete args. DynamicProperties is the
            // same instance, not a copy.
            Assert.Same(receiveArgs.DynamicProperties, received.DynamicProperties);
            Assert.Equal("receive state", Assert.IsType<UdpReceiveCompleteArgs>(calls[1]).State);

            Callbacks sent = new Callbacks();
            UdpSendArgs sendArgs = new UdpSendArgs(new byte[] { 4, 5 }, "127.0.0.1", receiver.LocalPort, "send state")
            {
                OnSuccess = sent.Add,
                OnFailure = sent.Add,
                OnComplete = sent.Complete
            };
            // SendAsync goes inside whilePending, so the receive is already pending when the
            // datagram leaves.
            calls = Receive(receiver, new UdpReceiveArgs(null), socket => sender.SendAsync(sendArgs));

            Assert.Equal("send state", Assert.IsType<UdpSendSuccessArgs>(sent.Wait()[0]).State);
            Assert.IsType<UdpSendCompleteArgs>(sent.Calls[1]);
            Assert.Equal(new byte[] { 4, 5 }, Assert.IsType<UdpReceiveSuccessArgs>(calls[0]).Buffer);

            sender.Close();
            receiver.Close();
        }

        [Fact]
        public void ACallbackThatThrowsAfterSuccessRaisesNoOnFailure()
        {
            // The exception is thrown only on the test's thread, where a loopback send, and a
            // receive of a queued datagram, raise their callbacks inline.
            int testThread = Thread.CurrentThread.ManagedThreadId;
            UdpSocket receiver = BindLoopback();
            UdpSocket sender = BindLoopback();

            Callbacks sent = new Callbacks();
            UdpSendArgs sendArgs = new UdpSendArgs(new byte[] { 7 }, "127.0.0.1", receiver.LocalPort, null)
            {
                OnSuccess = args => { sent.Add(args); if (Thread.CurrentThread.ManagedThreadId == testThread) throw new InvalidOperationException("caller"); },
                OnFailure = sent.Add,
                OnComplete = sent.Complete
            };
            // The exception from OnSuccess comes out of SendAsync itself. The single recorded call
            // shows that neither OnFailure nor OnComplete ran after it.
            Assert.Equal("caller", Assert.Throws<InvalidOperationException>(() => sender.SendAsync(sendArgs)).Message);
            Assert.IsType<UdpSendSuccessArgs>(Assert.Single(sent.Calls));

            Callbacks received = new Callbacks();
            UdpReceiveArgs receiveArgs = new UdpReceiveArgs(null)
            {
                OnSuccess = received.Add,
                OnFailure = received.Add,
                OnComplete = args => { received.Complete(args); if (Thread.CurrentThread.ManagedThreadId == testThread) throw new InvalidOperationException("caller"); }
            };
            // The datagram {7} sent above is still queued, so this receive completes at once. The
            // exception from OnComplete comes out of ReceiveAsync.
            Assert.Throws<InvalidOperationException>(() => receiver.ReceiveAsync(receiveArgs));
            // Two calls, success then complete, show that the throw did not also raise OnFailure.
            Assert.Equal(2, received.Calls.Count);
            Assert.IsType<UdpReceiveCompleteArgs>(received.Calls[1]);

            sender.Close();
            receiver.Close();
        }

        [Fact]
        public void BindToATakenPortSetsAddressInUse()
        {
            UdpSocket first = BindLoopback();
            UdpSocket second = new UdpSocket(false);
            bool addressInUse;
            // Binding a port that is already in use sets addressInUse instead of throwing.
            second.Bind("127.0.0.1", first.LocalPort, out addressInUse);

            Assert.True(addressInUse);
            // The socket whose bind failed can still send, and the first socket receives the
            // datagram.
            List<object> calls = Receive(first, new UdpReceiveArgs(null), socket => second.Send(new byte[] { 6 }, "127.0.0.1", first.LocalPort));
            Assert.Equal(new byte[] { 6 }, Assert.IsType<UdpReceiveSuccessArgs>(calls[0]).Buffer);

            second.Close();
            first.Close();
        }

        [Fact]
        public void CloseWithReceivePendingReachesOnFailureThenOnComplete()
        {
            UdpSocket receiver = BindLoopback();

            // Closing the socket while a receive is pending ends the receive through OnFailure and
            // then OnComplete.
            List<object> calls = Receive(receiver, new UdpReceiveArgs(null), socket => socket.Close());

            Assert.Equal(2, calls.Count);
            Assert.StartsWith("Could not receive.", Assert.IsType<UdpReceiveFailureArgs>(calls[0]).Exception.Message);
            Assert.IsType<UdpReceiveCompleteArgs>(calls[1]);
            Assert.True(receiver.IsClosed);
        }
    }
}
