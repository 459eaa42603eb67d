/*
 * Wraps a UDP Socket for IPv4 or IPv6 with binding, synchronous and asynchronous sends, and
 * asynchronous receives into one reused buffer. Each asynchronous call passes its argument object
 * as the async state; the completion callback recovers it, ends the operation, and reports through
 * the caller's OnSuccess or OnFailure followed by OnComplete. Every report is a new result object
 * whose DynamicProperties is the same dictionary as the request's, so values set in one callback
 * are visible in the next. Received data is copied out of the shared buffer before any callback
 * runs.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace VALMEBEX
{
    public class UdpSocket
    {
        // ------------------------------------------------------------------------------------------
        // Felder
        // ------------------------------------------------------------------------------------------
        private bool _IsClosed;
        private Socket Socket;
        /// <summary>
        /// One 65535-byte buffer reused by every ReceiveAsync on this socket; a second receive
        /// started before the first completes writes into the same array.
        /// </summary>
        private byte[] ReceiveBuffer;

        // ------------------------------------------------------------------------------------------
        // Eigenschaften
        // ------------------------------------------------------------------------------------------
        /// <summary>
        ///     Gibt an, ob die Verbindung geschlossen wurde.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                return _IsClosed;
            }
        }

        /// <summary>
        ///     Lokaler Port, an den der Client gebunden ist.
        /// </summary>
        public int LocalPort
        {
            get
            {
                // Reads the endpoint the socket is bound to, so it depends on Bind or a first send
                // having bound it.
                return ((IPEndPoint)Socket.LocalEndPoint).Port;
            }
        }

        /// <summary>
        ///     Lokale IP-Adresse, an die der Client gebunden ist.
        /// </summary>
        public string LocalIPAddress
        {
            get
            {
                return ((IPEndPoint)Socket.LocalEndPoint).Address.ToString();
            }
        }

        // ------------------------------------------------------------------------------------------
        // Konstruktor
        // ------------------------------------------------------------------------------------------
        /// <summary>
        ///     Initialisiert eine neue Instanz des VALMEBEX.UdpSocket Objekts.
        /// </summary>
        /// <param name="ipv6">Gibt an, ob ein IPv6-UDP-Socket erstellt werden soll.</param>
        public UdpSocket(bool ipv6)
        {
            // Socket erstellen
            Socket = new Socket(ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // The socket is not bound here; Bind, or the first send, assigns the local endpoint.
            ReceiveBuffer = new byte[65535];
        }

        // ------------------------------------------------------------------------------------------
        // Öffentliche Methoden
        // ------------------------------------------------------------------------------------------
        public void Bind(string ipAddress, int port, out bool addressInUse)
        {
            // A malformed ipAddress throws FormatException from IPAddress.Parse before any bind is
            // attempted.
            try
            {
                Socket.Bind(new IPEndPoint(IPAddress.Parse(ipAddress), port));
                addressInUse = false;
            }
            catch (SocketException ex)
            {
                // Wenn die sockeOption SocketOptionName.ReuseAddress false ist, wirft eine benutzte IP/Port-Kombination im Fehlerfall eine SocketException mit dem SocketErrorCode AddressAlreadyInUse
                if (ex.SocketErrorCode != SocketError.AddressAlreadyInUse)
                {
                    throw ex;
                }
                addressInUse = true;
            }
        }

        /// <summary>
        ///     Sendet das angegebene Datenpaket synchron an den entsprechenden Port und an die entsprechende IP-Adresse.
        /// </summary>
        /// <param name="buffer">Datenpaket</param>
        /// <param name="ipAddress">IP-Adresse</param>
        /// <param name="port">Port</param>
        public void Send(byte[] buffer, string ipAddress, int port)
        {
            // Blocks until the datagram is handed to the socket; the address is parsed on every
            // call.
            Socket.SendTo(buffer, new IPEndPoint(IPAddress.Parse(ipAddress), port));
        }

        /// <summary>
        ///     Sendet das angegebene Datenpaket asynchron an den entsprechenden Port und an die entsprechende IP-Adresse.
        /// </summary>
        /// <param name="sendArgs">Datenpaket, IP-Adresse und Port</param>
        public void SendAsync(UdpSendArgs sendArgs)
        {
            // sendArgs travels as the async state to SendAsyncCallback; errors from parsing the
            // address or from BeginSendTo itself throw here, synchronously, and no callback runs.
            Socket.BeginSendTo(sendArgs.Buffer, 0, sendArgs.Buffer.Length, SocketFlags.None, new IPEndPoint(IPAddress.Parse(sendArgs.IPAddress), sendArgs.Port), new AsyncCallback(SendAsyncCallback), sendArgs);
        }

        private void SendAsyncCallback(IAsyncResult result)
        {
            UdpSendArgs sendArgs = (UdpSendArgs)result.AsyncState;

            try
            {
                // EndSendTo surfaces any error of the finished send, which sends the flow into the
                // failure path.
                this.Socket.EndSendTo(result);
            }
            catch (Exception ex)
            {
                // The reported exception keeps the original as InnerException and appends its
                // message after "Could not send."; OnComplete follows, and return skips the
                // success path.
                this.RaiseSendFailure(sendArgs, new Exception(String.Format("Could not send. {0}", ex.Message), ex));
                this.RaiseSendComplete(sendArgs);
                return;
            }

            // Outside the try, so an exception from the caller's callbacks is not reported as a
            // failed send.
            this.RaiseSendSuccess(sendArgs);
            this.RaiseSendComplete(sendArgs);
        }

        public void ReceiveAsync(UdpReceiveArgs receiveArgs)
        {
            // The placeholder endpoint matches the socket's address family, with any address and
            // port 0, so it can hold either kind of sender.
            EndPoint endPoint = Socket.AddressFamily == AddressFamily.InterNetwork ? new IPEndPoint(IPAddress.Any, 0) : new IPEndPoint(IPAddress.IPv6Any, 0);
            // receiveArgs travels as the async state; the datagram lands in the shared
            // ReceiveBuffer.
            Socket.BeginReceiveFrom(ReceiveBuffer, 0, ReceiveBuffer.Length, SocketFlags.None, ref endPoint, new AsyncCallback(ReceiveAsyncCallback), receiveArgs);
        }

        private void ReceiveAsyncCallback(IAsyncResult result)
        {
            UdpReceiveArgs receiveArgs = (UdpReceiveArgs)result.AsyncState;
            byte[] buffer;
            IPEndPoint remoteIPEndPoint;

            try
            {
                EndPoint endPoint = Socket.AddressFamily == AddressFamily.InterNetwork ? new IPEndPoint(IPAddress.Any, 0) : new IPEndPoint(IPAddress.IPv6Any, 0);
                // EndReceiveFrom returns the datagram length and replaces endPoint with the
                // sender's address and port.
                int bufferSize = this.Socket.EndReceiveFrom(result, ref endPoint);
                // Only the received bytes are copied into a new exact-length array, e.g. a 12-byte
                // datagram yields 12 bytes, so a later receive into ReceiveBuffer cannot alter
                // what callbacks see.
                buffer = new byte[bufferSize];
                Array.Copy(ReceiveBuffer, 0, buffer, 0, bufferSize);

                remoteIPEndPoint = (IPEndPoint)endPoint;
            }
            catch (Exception ex)
            {
                // Same shape as the send failure: the original exception becomes InnerException
                // after "Could not receive.", then OnComplete, then return.
                this.RaiseReceiveFailure(receiveArgs, new Exception(String.Format("Could not receive. {0}", ex.Message), ex));
                this.RaiseReceiveComplete(receiveArgs);
                return;
            }

            // Outside the try, as in SendAsyncCallback.
            this.RaiseReceiveSuccess(receiveArgs, buffer, remoteIPEndPoint.Address.ToString(), remoteIPEndPoint.Port);
            this.RaiseReceiveComplete(receiveArgs);
        }

        /// <summary>
        ///     Schließt die UDP-Verbindung.
        /// </summary>
        public void Close()
        {
            // IsClosed turns true only after Close returns; pending asynchronous operations then
            // finish through their callbacks, where the End call throws and is reported through
            // OnFailure.
            Socket.Close();
            this._IsClosed = true;
        }

        /// <summary>
        /// Each Raise helper does nothing when its callback is null and otherwise builds a fresh
        /// result object whose DynamicProperties is the request's dictionary itself, not a copy.
        /// </summary>
        private void RaiseSendSuccess(UdpSendArgs sendArgs)
        {
            if (sendArgs.OnSuccess != null)
            {
                sendArgs.OnSuccess(new UdpSendSuccessArgs()
                {
                    DynamicProperties = sendArgs.DynamicProperties,
                    Buffer = sendArgs.Buffer,
                    IPAddress = sendArgs.IPAddress,
                    Port = sendArgs.Port,
                    State = sendArgs.State
                });
            }
        }

        private void RaiseSendFailure(UdpSendArgs sendArgs, Exception exception)
        {
            if (sendArgs.OnFailure != null)
            {
                sendArgs.OnFailure(new UdpSendFailureArgs()
                {
                    DynamicProperties = sendArgs.DynamicProperties,
                    Buffer = sendArgs.Buffer,
                    IPAddress = sendArgs.IPAddress,
                    Port = sendArgs.Port,
                    State = sendArgs.State,
                    Exception = exception
                });
            }
        }

        private void RaiseSendComplete(UdpSendArgs sendArgs)
        {
            if (sendArgs.OnComplete != null)
            {
                sendArgs.OnComplete(new UdpSendCompleteArgs()
                {
                    DynamicProperties = sendArgs.DynamicProperties,
                    Buffer = sendArgs.Buffer,
                    IPAddress = sendArgs.IPAddress,
                    Port = sendArgs.Port,
                    State = sendArgs.State
                });
            }
        }

        private void RaiseReceiveSuccess(UdpReceiveArgs receiveArgs, byte[] buffer, string remoteIPAddress, int remotePort)
        {
            if (receiveArgs.OnSuccess != null)
            {
                // Receives the copied buffer and the sender's address as text with its port, taken
                // from the endpoint EndReceiveFrom filled in.
                receiveArgs.OnSuccess(new UdpReceiveSuccessArgs()
                {
                    DynamicProperties = receiveArgs.DynamicProperties,
                    State = receiveArgs.State,
                    Buffer = buffer,
                    RemoteIPAddress = remoteIPAddress,
                    RemotePort = remotePort
                });
            }
        }

        private void RaiseReceiveFailure(UdpReceiveArgs receiveArgs, Exception exception)
        {
            if (receiveArgs.OnFailure != null)
            {
                // A failed receive carries only the state, shared properties and the wrapped
                // exception; no buffer or sender is known.
                receiveArgs.OnFailure(new UdpReceiveFailureArgs()
                {
                    DynamicProperties = receiveArgs.DynamicProperties,
                    State = receiveArgs.State,
                    Exception = exception
                });
            }
        }

        private void RaiseReceiveComplete(UdpReceiveArgs receiveArgs)
        {
            if (receiveArgs.OnComplete != null)
            {
                receiveArgs.OnComplete(new UdpReceiveCompleteArgs()
                {
                    DynamicProperties = receiveArgs.DynamicProperties,
                    State = receiveArgs.State
                });
            }
        }
    }
}
