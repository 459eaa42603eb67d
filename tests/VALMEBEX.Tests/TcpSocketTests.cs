/*
 * Drives TcpSocket's callback-based connect, send and receive against a loopback TcpListener. Each
 * test checks which of OnSuccess and OnFailure fires, what it carries, and that OnComplete follows
 * it once. Connect blocks until OnComplete has run. Send and Receive return before completion, so
 * the test can act while the operation is pending.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace VALMEBEX.Tests
{
    public class TcpSocketTests
    {
        private static TcpListener Listen()
        {
            // Port 0 lets the system choose a free port, which PortOf then reads back.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        private static int PortOf(TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static List<object> Connect(TcpSocket socket, int port)
        {
            Callbacks callbacks = new Callbacks();
            socket.ConnectAsync("127.0.0.1", port, new TcpConnectArgs() { OnSuccess = callbacks.Add, OnFailure = callbacks.Add, OnComplete = callbacks.Complete });
            return callbacks.Wait();
        }

        private static Callbacks Send(TcpSocket socket, TcpSendArgs sendArgs)
        {
            Callbacks callbacks = new Callbacks();
            sendArgs.OnSuccess = callbacks.Add;
            sendArgs.OnFailure = callbacks.Add;
            sendArgs.OnComplete = callbacks.Complete;
            socket.SendAsync(sendArgs);
            return callbacks;
        }

        private static Callbacks Receive(TcpSocket socket, TcpReceiveArgs receiveArgs)
        {
            Callbacks callbacks = new Callbacks();
            receiveArgs.OnSuccess = callbacks.Add;
            receiveArgs.OnFailure = callbacks.Add;
            receiveArgs.OnComplete = callbacks.Complete;
            socket.ReceiveAsync(receiveArgs);
            return callbacks;
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            // A five-second read timeout makes missing bytes fail the test instead of blocking it.
            stream.ReadTimeout = 5000;
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        [Fact]
        public void ConnectSendAndReceive()
        {
            TcpListener listener = Listen();
            TcpSocket socket = new TcpSocket(false);

            Assert.IsType<TcpConnectSuccessArgs>(Connect(socket, PortOf(listener))[0]);
            TcpClient peer = listener.AcceptTcpClient();
            NetworkStream stream = peer.GetStream();

            // The first send passes an explicit 3000 ms timeout and a dynamic value. Both must
            // reach the success and complete args unchanged.
            TcpSendArgs first = new TcpSendArgs(new byte[] { 1, 2, 3 }, 3000);
            first.SetDynamicValue("key", "value");
            List<object> calls = Send(socket, first).Wait();
            TcpSendSuccessArgs sent = Assert.IsType<TcpSendSuccessArgs>(calls[0]);
            Assert.Same(first.Buffer, sent.Buffer);
            Assert.Equal(3000, sent.Timeout);
            // The success args share the same DynamicProperties instance, not an equal copy.
            Assert.Same(first.DynamicProperties, sent.DynamicProperties);
            Assert.Equal(3000, Assert.IsType<TcpSendCompleteArgs>(calls[1]).Timeout);

            // The second send is not awaited before reading. Reading five bytes shows both buffers
            // arrive in order, back to back.
            Callbacks second = Send(socket, new TcpSendArgs(new byte[] { 4, 5 }));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, ReadExactly(stream, 5));
            Assert.IsType<TcpSendSuccessArgs>(second.Wait()[0]);

            stream.Write(new byte[] { 7, 8 });
            TcpReceiveArgs receiveArgs = new TcpReceiveArgs(3000);
            receiveArgs.SetDynamicValue("key", "value");
            calls = Receive(socket, receiveArgs).Wait();
            TcpReceiveSuccessArgs received = Assert.IsType<TcpReceiveSuccessArgs>(calls[0]);
            Assert.Equal(new byte[] { 7, 8 }, received.Buffer);
            Assert.Equal(3000, received.Timeout);
            Assert.Same(receiveArgs.DynamicProperties, received.DynamicProperties);
            Assert.IsType<TcpReceiveCompleteArgs>(calls[1]);

            peer.Close();
            // Once the peer closes, a receive still reports success, with an empty buffer marking
            // the end of the stream.
            Assert.Empty(Assert.IsType<TcpReceiveSuccessArgs>(Receive(socket, new TcpReceiveArgs()).Wait()[0]).Buffer);

            socket.Close();
            listener.Stop();
        }

        [Fact]
        public void ConnectWithNoListenerReachesOnFailureThenOnComplete()
        {
            TcpListener listener = Listen();
            int port = PortOf(listener);
            // The listener is stopped right away, so the chosen port most likely has no listener
            // and the connect is refused.
            listener.Stop();

            List<object> calls = Connect(new TcpSocket(false), port);

            Assert.Equal(2, calls.Count);
            Assert.StartsWith("Could not connect.", Assert.IsType<TcpConnectFailureArgs>(calls[0]).Exception.Message);
            Assert.IsType<TcpConnectCompleteArgs>(calls[1]);
        }

        [Fact]
        public void ReceiveFromASilentPeerTimesOutOnce()
        {
            TcpListener listener = Listen();
            TcpSocket socket = new TcpSocket(false);
            Connect(socket, PortOf(listener));
            TcpClient peer = listener.AcceptTcpClient();

            // A 200 ms receive timeout with a peer that never writes.
            Callbacks callbacks = Receive(socket, new TcpReceiveArgs(200));
            List<object> calls = callbacks.Wait();
            // Resetting the completion signal and watching it stay unset for 500 ms shows that
            // OnComplete does not fire a second time after the timeout.
            callbacks.Completed.Reset();

            Assert.False(callbacks.Completed.Wait(500));
            Assert.Equal(2, calls.Count);
            TcpReceiveFailureArgs failure = Assert.IsType<TcpReceiveFailureArgs>(calls[0]);
            Assert.True(failure.TimedOut);
            Assert.Contains("timed out", failure.Exception.Message);
            Assert.IsType<TcpReceiveCompleteArgs>(calls[1]);
            // A receive timeout also closes the socket.
            Assert.True(socket.IsClosed);

            peer.Close();
            listener.Stop();
        }
    }
}
