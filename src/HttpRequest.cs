/*
 * Data holders for an HTTP exchange. HttpRequestArgs describes the request (method, URL, binary or
 * text body, headers, timeout) and carries two hooks whose argument types wrap the created
 * WebRequest and the received WebResponse. HttpResponseArgs links a result back to its request
 * args, and the two Send argument types expose snapshots whose setters are internal, so only code
 * in this assembly can fill them.
 */
using System;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace VALMEBEX
{
    /// <summary>
    /// Derives from Dynamic, so callers can attach extra keyed values through DynamicProperties
    /// alongside the fixed properties.
    /// </summary>
    public class HttpRequestArgs : Dynamic
    {
        public object Sender
        {
            get;
            set;
        }

        public HttpMethod Method
        {
            get;
            set;
        }

        public byte[] BinaryContent
        {
            get;
            set;
        }

        public string TextContent
        {
            get;
            set;
        }

        public string Url
        {
            get;
            set;
        }

        public NameValueCollection Headers
        {
            get;
            private set;
        }

        public int Timeout
        {
            get;
            set;
        }

        public SingleAction<HttpRequestCreatedArgs> OnRequestCreated
        {
            get;
            set;
        }

        public SingleAction<HttpResponseReceivedArgs> OnResponseReceived
        {
            get;
            set;
        }

        /// <summary>
        /// Headers is created here and has a private setter, so callers add entries to it rather
        /// than replace it; Method starts as Post and Timeout as 15000.
        /// </summary>
        public HttpRequestArgs()
        {
            Timeout = 15000;
            Method = HttpMethod.Post;
            Headers = new NameValueCollection();
        }
    }

    public class HttpRequestCreatedArgs
    {
        public HttpRequestArgs RequestArgs
        {
            get;
            set;
        }

        public object Sender
        {
            get;
            set;
        }

        public WebRequest Request
        {
            get;
            set;
        }
    }

    public class HttpResponseArgs
    {
        public byte[] BinaryContent
        {
            get;
            set;
        }

        public string TextContent
        {
            get;
            set;
        }

        public int StatusCode
        {
            get;
            set;
        }

        public NameValueCollection Headers
        {
            get;
            private set;
        }

        public Exception Exception
        {
            get;
            set;
        }

        public HttpRequestArgs RequestArgs
        {
            get;
            set;
        }

        /// <summary>
        /// The response keeps a reference to the request arguments it answers and starts with an
        /// empty, non-replaceable header collection.
        /// </summary>
        public HttpResponseArgs(HttpRequestArgs requestArgs)
        {
            RequestArgs = requestArgs;
            Headers = new NameValueCollection();
        }
    }

    /// <summary>
    /// Every setter is internal, so outside the assembly these are read-only views of a completed
    /// send.
    /// </summary>
    public class HttpSendFinishArgs
    {
        public object Sender
        {
            get;
            internal set;
        }

        public byte[] RequestBinaryContent
        {
            get;
            internal set;
        }

        public string RequestTextContent
        {
            get;
            internal set;
        }

        public byte[] ResponseBinaryContent
        {
            get;
            internal set;
        }

        public string ResponseTextContent
        {
            get;
            internal set;
        }

        public NameValueCollection ResponseHeaders
        {
            get;
            internal set;
        }
    }

    public class HttpSendStartArgs
    {
        public object Sender
        {
            get;
            internal set;
        }

        public byte[] RequestBinaryContent
        {
            get;
            internal set;
        }

        public string RequestTextContent
        {
            get;
            internal set;
        }
    }
}
