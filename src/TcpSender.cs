/*
 * Argument types for an asynchronous TCP send. TcpSendArgs holds the bytes to send, a timeout, and
 * success, failure and complete callbacks; each result type echoes the buffer and timeout through
 * internal setters, and the failure type adds the exception and whether it timed out.
 */
using System;

namespace VALMEBEX
{
    public class TcpSendArgs : Dynamic
    {
        public byte[] Buffer
        {
            get;
            set;
        }

        public int Timeout
        {
            get;
            set;
        }

        public bool WillTimeout
        {
            get
            {
                // Only a positive Timeout counts; the one-argument constructor passes 0, which
                // leaves WillTimeout false.
                return Timeout > 0;
            }
        }

        public SingleAction<TcpSendSuccessArgs> OnSuccess
        {
            get;
            set;
        }

        public SingleAction<TcpSendFailureArgs> OnFailure
        {
            get;
            set;
        }

        public SingleAction<TcpSendCompleteArgs> OnComplete
        {
            get;
            set;
        }

        public TcpSendArgs(byte[] buffer) : this(buffer, 0)
        {
        }

        public TcpSendArgs(byte[] buffer, int timeout)
        {
            // A null buffer is rejected at construction, so Buffer is non-null unless later
            // replaced through its public setter.
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            Buffer = buffer;
            Timeout = timeout;
        }
    }

    public class TcpSendCompleteArgs : Dynamic
    {
        public byte[] Buffer
        {
            get;
            internal set;
        }

        public int Timeout
        {
            get;
            internal set;
        }
    }

    public class TcpSendFailureArgs : Dynamic
    {
        public byte[] Buffer
        {
            get;
            internal set;
        }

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

    public class TcpSendSuccessArgs : Dynamic
    {
        public byte[] Buffer
        {
            get;
            internal set;
        }

        public int Timeout
        {
            get;
            internal set;
        }
    }
}
