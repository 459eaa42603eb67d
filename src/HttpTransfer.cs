/*
 * Sends one HTTP request synchronously and fills an HttpResponseArgs created up front. Send builds
 * the WebRequest, lets the request's own OnRequestCreated adjust it, raises the static
 * OnSendStart, writes any body, and then hands the answer to ReadResponse. ReadResponse raises the
 * request's OnResponseReceived and then the static OnSendFinish. OnSendStart and OnSendFinish are
 * static, so one handler set there sees the sends of every caller. When no answer comes back,
 * neither OnResponseReceived nor OnSendFinish is raised.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace VALMEBEX
{
    /// <summary>
    /// Sends the request an HttpRequestArgs describes through System.Net.WebRequest and returns the
    /// answer as HttpResponseArgs. A failed request does not throw: its exception goes to
    /// HttpResponseArgs.Exception.
    /// </summary>
    public static class HttpTransfer
    {
        // ------------------------------------------------------------------------------------------
        // Eigenschaften
        // ------------------------------------------------------------------------------------------
        /// <summary>
        /// Raised by every Send just before the body goes out.
        /// </summary>
        public static SingleAction<HttpSendStartArgs> OnSendStart
        {
            get;
            set;
        }

        /// <summary>
        /// Raised by every Send once the answer is read, also for an error answer such as a 404.
        /// </summary>
        public static SingleAction<HttpSendFinishArgs> OnSendFinish
        {
            get;
            set;
        }

        // ------------------------------------------------------------------------------------------
        // Öffentliche Methoden
        // ------------------------------------------------------------------------------------------
        public static HttpResponseArgs Send(HttpRequestArgs requestArgs)
        {
            // Created before the try so that the catch can fill the same object, which is then
            // returned.
            HttpResponseArgs responseArgs = new HttpResponseArgs(requestArgs);

            try
            {
                // Any exception from here on, including one for a malformed Url, is caught below.
                // ReadResponse then runs only for a WebException that carries an answer.
                WebRequest request = WebRequest.Create(requestArgs.Url);
                // Every method other than Get is sent as POST.
                request.Method = requestArgs.Method == HttpMethod.Get ? "GET" : "POST";
                // WebRequest.Timeout is in milliseconds.
                request.Timeout = requestArgs.Timeout;
                request.Headers.Add(requestArgs.Headers);
                // The caller may still adjust the request here, before anything is sent.
                RaiseRequestCreated(requestArgs, request);

                // BinaryContent wins over TextContent. With neither, no body is sent.
                byte[] content = requestArgs.BinaryContent;
                if (content == null && requestArgs.TextContent != null)
                {
                    // Text is sent as UTF-8, so "é" becomes two bytes.
                    content = Encoding.UTF8.GetBytes(requestArgs.TextContent);
                }

                // The handler gets the request's own BinaryContent and TextContent, not the
                // encoded bytes. With only text set, RequestBinaryContent is null.
                RaiseSendStart(requestArgs);
                if (content != null)
                {
                    // For a GET that has content, HttpWebRequest refuses the request stream, and
                    // that exception lands in Exception.
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(content, 0, content.Length);
                    }
                }

                // For a non-success status, GetResponse throws WebException, so the answer is read
                // from the catch instead.
                using (WebResponse response = request.GetResponse())
                {
                    ReadResponse(requestArgs, responseArgs, response);
                }
            }
            catch (Exception ex)
            {
                // Exception is set before the answer is read, so an error answer fills both
                // Exception and StatusCode with the content.
                responseArgs.Exception = ex;

                // Where the server did answer, as with a 404, the answer is read all the same.
                WebException webException = ex as WebException;
                if (webException != null && webException.Response != null)
                {
                    // Disposing here releases the connection that the error answer holds.
                    using (WebResponse response = webException.Response)
                    {
                        ReadResponse(requestArgs, responseArgs, response);
                    }
                }
            }

            return responseArgs;
        }

        /// <summary>
        /// Fills StatusCode, Headers and the content from the answer, decoding the text as UTF-8.
        /// </summary>
        private static void ReadResponse(HttpRequestArgs requestArgs, HttpResponseArgs responseArgs, WebResponse response)
        {
            responseArgs.StatusCode = (int)((HttpWebResponse)response).StatusCode;
            // Headers are added to the collection that already exists on responseArgs.
            responseArgs.Headers.Add(response.Headers);

            using (Stream stream = response.GetResponseStream())
            using (MemoryStream content = new MemoryStream())
            {
                // The whole body is buffered in memory before any handler runs.
                stream.CopyTo(content);
                responseArgs.BinaryContent = content.ToArray();
            }
            // The text is decoded even when the body is binary.
            responseArgs.TextContent = Encoding.UTF8.GetString(responseArgs.BinaryContent);

            // OnResponseReceived runs first, while the response is still open, because the caller
            // disposes it only after ReadResponse returns.
            RaiseResponseReceived(requestArgs, response, responseArgs.BinaryContent);
            RaiseSendFinish(requestArgs, responseArgs);
        }

        private static void RaiseRequestCreated(HttpRequestArgs requestArgs, WebRequest request)
        {
            if (requestArgs.OnRequestCreated != null)
            {
                requestArgs.OnRequestCreated(new HttpRequestCreatedArgs()
                {
                    RequestArgs = requestArgs,
                    Sender = requestArgs.Sender,
                    Request = request
                });
            }
        }

        private static void RaiseResponseReceived(HttpRequestArgs requestArgs, WebResponse response, byte[] content)
        {
            if (requestArgs.OnResponseReceived != null)
            {
                requestArgs.OnResponseReceived(new HttpResponseReceivedArgs()
                {
                    RequestArgs = requestArgs,
                    Sender = requestArgs.Sender,
                    Response = response,
                    Content = content
                });
            }
        }

        private static void RaiseSendStart(HttpRequestArgs requestArgs)
        {
            if (OnSendStart != null)
            {
                OnSendStart(new HttpSendStartArgs()
                {
                    Sender = requestArgs.Sender,
                    RequestBinaryContent = requestArgs.BinaryContent,
                    RequestTextContent = requestArgs.TextContent
                });
            }
        }

        private static void RaiseSendFinish(HttpRequestArgs requestArgs, HttpResponseArgs responseArgs)
        {
            if (OnSendFinish != null)
            {
                // ResponseHeaders is the same collection as responseArgs.Headers, so a handler
                // that changes it changes the returned response.
                OnSendFinish(new HttpSendFinishArgs()
                {
                    Sender = requestArgs.Sender,
                    RequestBinaryContent = requestArgs.BinaryContent,
                    RequestTextContent = requestArgs.TextContent,
                    ResponseBinaryContent = responseArgs.BinaryContent,
                    ResponseTextContent = responseArgs.TextContent,
                    ResponseHeaders = responseArgs.Headers
                });
            }
        }
    }
}
