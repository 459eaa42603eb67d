/*
 * Argument types for an asynchronous TCP receive. TcpReceiveArgs carries a timeout and three
 * callbacks; the success, failure and complete types report that timeout back through internal
 * setters, with the received bytes on success and the exception plus a timed-out flag on failure.
 */
using System;

namespace VALMEBEX
{
    public class TcpReceiveArgs : Dynamic
    {
        public int Timeout
        {
            get;
            set;
        }

        public bool WillTimeout
        {
            get
            {
                // Zero or negative Timeout means no timeout; the parameterless constructor passes
                // 0, so by default WillTimeout is false.
                return Timeout > 0;
            }
        }

        public SingleAction<TcpReceiveSuccessArgs> OnSuccess
        {
            get;
            set;
        }

        public SingleAction<TcpReceiveFailureArgs> OnFailure
        {
            get;
            set;
        }

        public SingleAction<TcpReceiveCompleteArgs> OnComplete
        {
            get;
            set;
        }

        public TcpReceiveArgs() : this(0)
        {

        }

        public TcpReceiveArgs(int timeout)
        {
            Timeout = timeout;
        }
    }

    public class TcpReceiveCompleteArgs : Dynamic
    {
        public int Timeout
        {
            get;
            internal set;
        }
    }

    public class TcpReceiveFailureArgs : Dynamic
    {
        public int Timeout
        {
            get;
            internal set;
        }

        public Exception Exception
        {
            get;
            internal set;
        }

        public bool TimedOut
        {
            get;
            internal set;
        }
    }

    public class TcpReceiveSuccessArgs : Dynamic
    {
        public int Timeout
        {
            get;
            internal set;
        }

        public byte[] Buffer
        {
            get;
            internal set;
        }
    }
}
