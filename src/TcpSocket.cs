using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace VALMEBEX
{
    /// <summary>
    /// Wraps one TCP socket. Async results go to the callbacks in the argument objects: OnSuccess
    /// or OnFailure first, then OnComplete. Each request raises exactly one of OnSuccess and
    /// OnFailure.
    /// </summary>
    public class TcpSocket
    {
        // ------------------------------------------------------------------------------------------
        // Felder
        // ------------------------------------------------------------------------------------------
        private bool _IsClosed;
        private Socket Socket;
        /// <summary>
        /// One buffer serves every receive on this instance. The callback copies each read out
        /// before raising success.
        /// </summary>
        private byte[] ReceiveBuffer;

        /// <summary>
        /// A send or receive in flight. Finished turns 1 once, by the socket's answer or by the
        /// timer, and only that one raises the request's callbacks.
        /// </summary>
        private class Operation
        {
            public object Args;
            public int Finished;
            public Timer Timer;
        }

        // ------------------------------------------------------------------------------------------
        // Eigenschaften
        // ------------------------------------------------------------------------------------------
        /// <summary>
        ///     Gibt an, ob die Verbindung geschlossen wurde.
        /// </summary>
        public bool IsClosed
        {
            // True once Close has run, by the caller or by a timeout, and it never turns false again.
            get
            {
                return _IsClosed;
            }
        }

        // ------------------------------------------------------------------------------------------
        // Konstruktor
        // ------------------------------------------------------------------------------------------
        /// <summary>
        ///     Initialisiert eine neue Instanz des VALMEBEX.TcpSocket Objekts.
        /// </summary>
        /// <param name="ipv6">Gibt an, ob ein IPv6-TCP-Socket erstellt werden soll.</param>
        public TcpSocket(bool ipv6)
        {
            // Socket erstellen
            Socket = new Socket(ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            ReceiveBuffer = new byte[65535];
        }

        // ------------------------------------------------------------------------------------------
        // Öffentliche Methoden
        // ------------------------------------------------------------------------------------------
        /// <summary>
        ///     Verbindet den Socket asynchron mit der angegebenen IP-Adresse und dem angegebenen Port.
        /// </summary>
        public void ConnectAsync(string ipAddress, int port, TcpConnectArgs connectArgs)
        {
            // Parse and BeginConnect errors are thrown to the caller here, before any callback runs.
            Socket.BeginConnect(new IPEndPoint(IPAddress.Parse(ipAddress), port), new AsyncCallback(ConnectAsyncCallback), connectArgs);
        }

        private void ConnectAsyncCallback(IAsyncResult result)
        {
            TcpConnectArgs connectArgs = (TcpConnectArgs)result.AsyncState;

            try
            {
                this.Socket.EndConnect(result);
            }
            catch (Exception ex)
            {
                this.RaiseConnectFailure(connectArgs, new Exception(String.Format("Could not connect. {0}", ex.Message), ex));
                this.RaiseConnectComplete(connectArgs);
                return;
            }

            this.RaiseConnectSuccess(connectArgs);
            this.RaiseConnectComplete(connectArgs);
        }

        /// <summary>
        ///     Sendet den ganzen Buffer asynchron über die Verbindung.
        /// </summary>
        public void SendAsync(TcpSendArgs sendArgs)
        {
            Operation operation = new Operation() { Args = sendArgs };
            Socket.BeginSend(sendArgs.Buffer, 0, sendArgs.Buffer.Length, SocketFlags.None, new AsyncCallback(SendAsyncCallback), operation);
            StartTimer(operation, sendArgs.WillTimeout, sendArgs.Timeout, SendTimedOut);
        }

        private void SendAsyncCallback(IAsyncResult result)
        {
            Operation operation = (Operation)result.AsyncState;

            try
            {
                // The send completes only once the whole buffer has gone out, or throws.
                this.Socket.EndSend(result);
            }
            catch (Exception ex)
            {
                this.FinishSend(operation, new Exception(String.Format("Could not send. {0}", ex.Message), ex), false);
                return;
            }

            this.FinishSend(operation, null, false);
        }

        private void SendTimedOut(object state)
        {
            Operation operation = (Operation)state;
            this.FinishSend(operation, TimedOutException("send", ((TcpSendArgs)operation.Args).Timeout), true);
        }

        /// <summary>
        ///     Empfängt asynchron die nächsten Bytes der Verbindung.
        /// </summary>
        public void ReceiveAsync(TcpReceiveArgs receiveArgs)
        {
            // One read. An empty Buffer on success means the peer closed the connection.
            Operation operation = new Operation() { Args = receiveArgs };
            Socket.BeginReceive(ReceiveBuffer, 0, ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveAsyncCallback), operation);
            StartTimer(operation, receiveArgs.WillTimeout, receiveArgs.Timeout, ReceiveTimedOut);
        }

        private void ReceiveAsyncCallback(IAsyncResult result)
        {
            Operation operation = (Operation)result.AsyncState;
            byte[] buffer;

            try
            {
                int bufferSize = this.Socket.EndReceive(result);
                buffer = new byte[bufferSize];
                Array.Copy(ReceiveBuffer, 0, buffer, 0, bufferSize);
            }
            catch (Exception ex)
            {
                this.FinishReceive(operation, null, new Exception(String.Format("Could not receive. {0}", ex.Message), ex), false);
                return;
            }

            this.FinishReceive(operation, buffer, null, false);
        }

        private void ReceiveTimedOut(object state)
        {
            Operation operation = (Operation)state;
            this.FinishReceive(operation, null, TimedOutException("receive", ((TcpReceiveArgs)operation.Args).Timeout), true);
        }

        /// <summary>
        ///     Schließt die TCP-Verbindung.
        /// </summary>
        public void Close()
        {
            // Pending operations then complete, and their End calls throw ObjectDisposedException,
            // which is reported through OnFailure.
            Socket.Close();
            this._IsClosed = true;
        }

        /// <summary>
        /// Where willTimeout is true, operation ends in timedOut after timeout milliseconds unless
        /// the socket has answered by then.
        /// </summary>
        private static void StartTimer(Operation operation, bool willTimeout, int timeout, TimerCallback timedOut)
        {
            if (willTimeout)
            {
                operation.Timer = new Timer(timedOut, operation, timeout, Timeout.Infinite);
            }
        }

        /// <summary>
        /// True for the first caller only, the socket's callback or the timer.
        /// </summary>
        private static bool Finish(Operation operation)
        {
            if (Interlocked.Exchange(ref operation.Finished, 1) != 0)
            {
                return false;
            }

            if (operation.Timer != null)
            {
                operation.Timer.Dispose();
            }

            return true;
        }

        private static Exception TimedOutException(string action, int timeout)
        {
            TimeoutException ex = new TimeoutException(String.Format("The operation timed out after {0} ms.", timeout));
            return new Exception(String.Format("Could not {0}. {1}", action, ex.Message), ex);
        }

        /// <summary>
        /// A pending socket operation can't be cancelled alone, so a timeout closes the socket.
        /// </summary>
        private void FinishSend(Operation operation, Exception exception, bool timedOut)
        {
            if (!Finish(operation))
            {
                return;
            }

            if (timedOut)
            {
                this.Close();
            }

            TcpSendArgs sendArgs = (TcpSendArgs)operation.Args;
            if (exception == null)
            {
                this.RaiseSendSuccess(sendArgs);
            }
            else
            {
                this.RaiseSendFailure(sendArgs, exception, timedOut);
            }
            this.RaiseSendComplete(sendArgs);
        }

        private void FinishReceive(Operation operation, byte[] buffer, Exception exception, bool timedOut)
        {
            if (!Finish(operation))
            {
                return;
            }

            if (timedOut)
            {
                this.Close();
            }

            TcpReceiveArgs receiveArgs = (TcpReceiveArgs)operation.Args;
            if (exception == null)
            {
                this.RaiseReceiveSuccess(receiveArgs, buffer);
            }
            else
            {
                this.RaiseReceiveFailure(receiveArgs, exception, timedOut);
            }
            this.RaiseReceiveComplete(receiveArgs);
        }

        /// <summary>
        /// Result arguments share the request's DynamicProperties dictionary rather than a copy. A
        /// change made in one callback is visible in later callbacks and on the request.
        /// </summary>
        private void RaiseConnectSuccess(TcpConnectArgs connectArgs)
        {
            if (connectArgs.OnSuccess != null)
            {
                connectArgs.OnSuccess(new TcpConnectSuccessArgs()
                {
                    DynamicProperties = connectArgs.DynamicProperties
                });
            }
        }

        private void RaiseConnectFailure(TcpConnectArgs connectArgs, Exception exception)
        {
            if (connectArgs.OnFailure != null)
            {
                connectArgs.OnFailure(new TcpConnectFailureArgs()
                {
                    DynamicProperties = connectArgs.DynamicProperties,
                    Exception = exception
                });
            }
        }

        private void RaiseConnectComplete(TcpConnectArgs connectArgs)
        {
            if (connectArgs.OnComplete != null)
            {
                connectArgs.OnComplete(new TcpConnectCompleteArgs()
                {
                    DynamicProperties = connectArgs.DynamicProperties
                });
            }
        }

        private void RaiseSendSuccess(TcpSendArgs sendArgs)
        {
            if (sendArgs.OnSuccess != null)
            {
                sendArgs.OnSuccess(new TcpSendSuccessArgs()
                {
                    DynamicProperties = sendArgs.DynamicProperties,
                    Buffer = sendArgs.Buffer,
                    Timeout = sendArgs.Timeout
                });
            }
        }

        private void RaiseSendFailure(TcpSendArgs sendArgs, Exception exception, bool timedOut)
        {
            if (sendArgs.OnFailure != null)
            {
                sendArgs.OnFailure(new TcpSendFailureArgs()
                {
                    DynamicProperties = sendArgs.DynamicProperties,
                    Buffer = sendArgs.Buffer,
                    Timeout = sendArgs.Timeout,
                    Exception = exception,
                    TimedOut = timedOut
                });
            }
        }

        private void RaiseSendComplete(TcpSendArgs sendArgs)
        {
            if (sendArgs.OnComplete != null)
            {
                sendArgs.OnComplete(new TcpSendCompleteArgs()
                {
                    DynamicProperties = sendArgs.DynamicProperties,
                    Buffer = sendArgs.Buffer,
                    Timeout = sendArgs.Timeout
                });
            }
        }

        private void RaiseReceiveSuccess(TcpReceiveArgs receiveArgs, byte[] buffer)
        {
            if (receiveArgs.OnSuccess != null)
            {
                receiveArgs.OnSuccess(new TcpReceiveSuccessArgs()
                {
                    DynamicProperties = receiveArgs.DynamicProperties,
                    Timeout = receiveArgs.Timeout,
                    Buffer = buffer
                });
            }
        }

        private void RaiseReceiveFailure(TcpReceiveArgs receiveArgs, Exception exception, bool timedOut)
        {
            if (receiveArgs.OnFailure != null)
            {
                receiveArgs.OnFailure(new TcpReceiveFailureArgs()
                {
                    DynamicProperties = receiveArgs.DynamicProperties,
                    Timeout = receiveArgs.Timeout,
                    Exception = exception,
                    TimedOut = timedOut
                });
            }
        }

        private void RaiseReceiveComplete(TcpReceiveArgs receiveArgs)
        {
            if (receiveArgs.OnComplete != null)
            {
                receiveArgs.OnComplete(new TcpReceiveCompleteArgs()
                {
                    DynamicProperties = receiveArgs.DynamicProperties,
                    Timeout = receiveArgs.Timeout
                });
            }
        }
    }
}
