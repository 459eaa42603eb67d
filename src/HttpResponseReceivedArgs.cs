/*
 * Holds what HttpRequestArgs.OnResponseReceived is given: the originating request args, sender,
 * raw WebResponse and the response body bytes.
 */
using System.Net;

namespace VALMEBEX
{
    public class HttpResponseReceivedArgs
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

        public WebResponse Response
        {
            get;
            set;
        }

        public byte[] Content
        {
            get;
            set;
        }
    }
}
