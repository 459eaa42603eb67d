/*
 * Runs HttpTransfer.Send against a local HttpListener that answers exactly one request per test.
 * It checks the request method, body and headers, and the response fields. It also checks the
 * order of the four callbacks, and how error statuses and timeouts are reported through the result
 * instead of being thrown. The constructor starts the listener before each test and Dispose shuts
 * it down. Dispose also clears the static send hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace VALMEBEX.Tests
{
    public class HttpTransferTests : IDisposable
    {
        private readonly HttpListener Listener = new HttpListener();
        private readonly string Url;
        private string ReceivedMethod;
        private bool ReceivedBody;

        /// <summary>
        /// Listens on a free port of 127.0.0.1.
        /// </summary>
        public HttpTransferTests()
        {
            // Binding port 0 makes the system pick a free port, which the HttpListener then takes.
            // The probe is stopped first so the port is free again for the listener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = String.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            Listener.Prefixes.Add(Url);
            Listener.Start();
        }

        public void Dispose()
        {
            // OnSendStart and OnSendFinish are static, so leaving them set would feed later tests'
            // sends into this test's list.
            HttpTransfer.OnSendStart = null;
            HttpTransfer.OnSendFinish = null;
            Listener.Close();
        }

        /// <summary>
        /// Answers the next request with statusCode and content, or, where content is null, never.
        /// </summary>
        private void Answer(int statusCode, Func<HttpListenerRequest, string> content)
        {
            // Only one BeginGetContext is issued, so each call to Answer serves a single request.
            // The handler records the method and whether a body came, for the test thread to
            // assert after Send returns.
            Listener.BeginGetContext(result =>
            {
                try
                {
                    HttpListenerContext context = Listener.EndGetContext(result);
                    ReceivedMethod = context.Request.HttpMethod;
                    ReceivedBody = context.Request.HasEntityBody;
                    if (content != null)
                    {
                        context.Response.StatusCode = statusCode;
                        // The request's X-Request value is echoed as X-Reply. One assertion then
                        // shows both that request headers are sent and that response headers are
                        // read.
                        context.Response.Headers["X-Reply"] = context.Request.Headers["X-Request"];
                        byte[] bytes = Encoding.UTF8.GetBytes(content(context.Request));
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (HttpListenerException)
                {
                }
            }, null);
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            return new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        }

        [Fact]
        public void PostSendsTextAndHeadersAndRaisesEveryCallbackOnce()
        {
            Answer(200, ReadBody);
            List<object> calls = new List<object>();
            HttpTransfer.OnSendStart = calls.Add;
            HttpTransfer.OnSendFinish = calls.Add;
            // No Method is set, yet the listener receives POST. The non-ASCII text checks UTF-8 in
            // both directions, because ReadBody echoes the body back.
            HttpRequestArgs requestArgs = new HttpRequestArgs() { Url = Url, TextContent = "grüße", Sender = this };
            requestArgs.Headers.Add("X-Request", "one");
            requestArgs.OnRequestCreated = calls.Add;
            requestArgs.OnResponseReceived = calls.Add;

            HttpResponseArgs response = HttpTransfer.Send(requestArgs);

            Assert.Null(response.Exception);
            Assert.Equal("POST", ReceivedMethod);
            Assert.Equal(200, response.StatusCode);
            Assert.Equal("grüße", response.TextContent);
            Assert.Equal(Encoding.UTF8.GetBytes("grüße"), response.BinaryContent);
            Assert.Equal("one", response.Headers["X-Reply"]);
            Assert.Same(requestArgs, response.RequestArgs);

            // Exactly four calls arrive, in the order request created, send start, response
            // received and send finish, each carrying the same Sender.
            Assert.Equal(4, calls.Count);
            HttpRequestCreatedArgs created = Assert.IsType<HttpRequestCreatedArgs>(calls[0]);
            Assert.Same(requestArgs, created.RequestArgs);
            Assert.Same(this, created.Sender);
            Assert.Equal("POST", created.Request.Method);
            HttpSendStartArgs start = Assert.IsType<HttpSendStartArgs>(calls[1]);
            Assert.Same(this, start.Sender);
            Assert.Equal("grüße", start.RequestTextContent);
            HttpResponseReceivedArgs received = Assert.IsType<HttpResponseReceivedArgs>(calls[2]);
            Assert.Same(requestArgs, received.RequestArgs);
            Assert.Same(this, received.Sender);
            Assert.NotNull(received.Response);
            Assert.Equal(response.BinaryContent, received.Content);
            HttpSendFinishArgs finish = Assert.IsType<HttpSendFinishArgs>(calls[3]);
            Assert.Same(this, finish.Sender);
            Assert.Equal("grüße", finish.RequestTextContent);
            Assert.Equal("grüße", finish.ResponseTextContent);
            Assert.Equal(response.BinaryContent, finish.ResponseBinaryContent);
            Assert.Equal("one", finish.ResponseHeaders["X-Reply"]);
        }

        [Fact]
        public void GetSendsNoBody()
        {
            Answer(200, request => "got");

            HttpResponseArgs response = HttpTransfer.Send(new HttpRequestArgs() { Url = Url, Method = HttpMethod.Get });

            Assert.Null(response.Exception);
            Assert.Equal("GET", ReceivedMethod);
            // A GET sends no entity body at all.
            Assert.False(ReceivedBody);
            Assert.Equal("got", response.TextContent);
        }

        [Fact]
        public void ErrorAnswerFillsExceptionAndContent()
        {
            Answer(404, request => "missing");

            // Setting BinaryContent alone is enough to send a body.
            HttpResponseArgs response = HttpTransfer.Send(new HttpRequestArgs() { Url = Url, BinaryContent = new byte[] { 1 } });

            Assert.True(ReceivedBody);
            // A 404 is not thrown. It comes back as a WebException in the result, with the status
            // code and body still filled in.
            Assert.IsType<WebException>(response.Exception);
            Assert.Equal(404, response.StatusCode);
            Assert.Equal("missing", response.TextContent);
        }

        [Fact]
        public void NoAnswerWithinTimeoutFillsExceptionWithoutThrowing()
        {
            Answer(0, null);

            // Send runs on a worker, and the 5000 ms wait turns a hang into a failed assertion.
            // The 300 ms Timeout should end it well before that.
            Task<HttpResponseArgs> send = Task.Run(() => HttpTransfer.Send(new HttpRequestArgs() { Url = Url, Timeout = 300 }));

            Assert.True(send.Wait(5000));
            Assert.NotNull(send.Result.Exception);
            // With no answer received, StatusCode stays 0.
            Assert.Equal(0, send.Result.StatusCode);
        }
    }
}
