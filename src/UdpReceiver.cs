/*
 * Argument types for UdpSocket.ReceiveAsync. UdpReceiveArgs carries a caller state object and
 * three callbacks; UdpSocket builds the success, failure and complete objects from it, copying the
 * state and sharing its DynamicProperties, and adds the datagram bytes with the sender's address
 * and port on success or the exception on failure.
 */
using System;

namespace VALMEBEX
{
    public class UdpReceiveArgs : Dynamic
    {
        public object State
        {
            get;
            set;
        }

        public SingleAction<UdpReceiveSuccessArgs> OnSuccess
        {
            get;
            set;
        }

        public SingleAction<UdpReceiveFailureArgs> OnFailure
        {
            get;
            set;
        }

        public SingleAction<UdpReceiveCompleteArgs> OnComplete
        {
            get;
            set;
        }

        public UdpReceiveArgs(object state)
        {
            // State may be null; it is only passed through to the result objects.
            this.State = state;
        }
    }

    public class UdpReceiveCompleteArgs : Dynamic
    {
        public object State
        {
            get;
            internal set;
        }
    }

    public class UdpReceiveFailureArgs : Dynamic
    {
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

    public class UdpReceiveSuccessArgs : Dynamic
    {
        public object State
        {
            get;
            internal set;
        }

        public byte[] Buffer
        {
            get;
            internal set;
        }

        public string RemoteIPAddress
        {
            get;
            internal set;
        }

        public int RemotePort
        {
            get;
            internal set;
        }
    }
}
