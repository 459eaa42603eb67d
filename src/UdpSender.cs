/*
 * Argument types for UdpSocket.SendAsync. UdpSendArgs names the bytes, destination address and
 * port, a caller state object and success, failure and complete callbacks. UdpSocket answers with
 * new success, failure or complete objects that echo these values and share the request's
 * DynamicProperties dictionary; only the failure type adds the exception.
 */
using System;

namespace VALMEBEX
{
    public class UdpSendArgs : Dynamic
    {
        public byte[] Buffer
        {
            get;
            set;
        }

        public string IPAddress
        {
            get;
            set;
        }

        public int Port
        {
            get;
            set;
        }

        public object State
        {
            get;
            set;
        }

        public SingleAction<UdpSendSuccessArgs> OnSuccess
        {
            get;
            set;
        }

        public SingleAction<UdpSendFailureArgs> OnFailure
        {
            get;
            set;
        }

        public SingleAction<UdpSendCompleteArgs> OnComplete
        {
            get;
            set;
        }

        public UdpSendArgs(byte[] buffer, string ipAddress, int port, object state)
        {
            // Buffer and address are checked for null here because UdpSocket.SendAsync reads
            // Buffer.Length and parses IPAddress directly; the public setters can still replace
            // them later.
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (ipAddress == null)
            {
                throw new ArgumentNullException("ipAddress");
            }

            Buffer = buffer;
            IPAddress = ipAddress;
            // Port and address text are not validated here; a malformed address or a port outside
            // 0 to 65535 only throws when SendAsync builds its IPEndPoint, synchronously and
            // before any callback.
            Port = port;
            State = state;
        }
    }

    public class UdpSendCompleteArgs : Dynamic
    {
        public byte[] Buffer
        {
            get;
            internal set;
        }

        public string IPAddress
        {
            get;
            internal set;
        }

        public int Port
        {
            get;
            internal set;
        }

        public object State
        {
            get;
            internal set;
        }
    }

    public class UdpSendFailureArgs : Dynamic
    {
        public byte[] Buffer
        {
            get;
            internal set;
        }

        public string IPAddress
        {
            get;
            internal set;
        }

        public int Port
        {
            get;
            internal set;
        }

        public object State
        {
            get;
            internal set;
        }

        public Exception Exception
        {
            get;
            internal set;
        }
    }

    public class UdpSendSuccessArgs : Dynamic
    {
        public byte[] Buffer
        {
            get;
            internal set;
        }

        public string IPAddress
        {
            get;
            internal set;
        }

        public int Port
        {
            get;
            internal set;
        }

        public object State
        {
            get;
            internal set;
        }
    }
}
