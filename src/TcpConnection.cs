/*
 * Argument types for a TCP connect: TcpConnectArgs carries success, failure and complete
 * callbacks, each taking its own Dynamic-derived type, and only the failure type adds data, an
 * internally set exception.
 */
using System;

namespace VALMEBEX
{
    public class TcpConnectCompleteArgs : Dynamic
    {
    }

    public class TcpConnectFailureArgs : Dynamic
    {
        public Exception Exception
        {
            get;
            internal set;
        }
    }

    public class TcpConnectSuccessArgs : Dynamic
    {
    }

    public class TcpConnectArgs : Dynamic
    {
        public SingleAction<TcpConnectSuccessArgs> OnSuccess
        {
            get;
            set;
        }

        public SingleAction<TcpConnectFailureArgs> OnFailure
        {
            get;
            set;
        }

        public SingleAction<TcpConnectCompleteArgs> OnComplete
        {
            get;
            set;
        }
    }
}
