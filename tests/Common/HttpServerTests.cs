/*
 * Runs HttpServer on a free local port with a request handler and checks the answers. A working
 * handler gives 200 with its output, a handler that throws gives 400, no handler gives 404, and
 * after Stop there is no answer at all.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Common.Http;
using Xunit;

namespace Tests.Common
{
    public class HttpServerTests
    {
        private class Handler : IHttpRequestHandler
        {
            public string mBody;
            public void Handle(HttpListenerContext pContext)
            {
                if (mBody == null)
                {
                    throw new InvalidOperationException("no body");
                }
                byte[] lBytes = Encoding.UTF8.GetBytes(mBody + pContext.Request.Url.AbsolutePath);
                pContext.Response.OutputStream.Write(lBytes, 0, lBytes.Length);
            }
        }

        private static string FreePrefix()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // server can bind that port.
            TcpListener lListener = new TcpListener(IPAddress.Loopback, 0);
            lListener.Start();
            int lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
            lListener.Stop();
            return "http://127.0.0.1:" + lPort + "/";
        }

        private static HttpStatusCode Get(string pUrl, out string pBody)
        {
            HttpWebRequest lRequest = (HttpWebRequest)WebRequest.Create(pUrl);
            lRequest.Timeout = 5000;
            // With no proxy, the request goes straight to the loopback address.
            lRequest.Proxy = null;
            HttpWebResponse lResponse;
            try
            {
                lResponse = (HttpWebResponse)lRequest.GetResponse();
            }
            catch (WebException e)
            {
                // Error statuses arrive as WebException, and the response inside it is read like a
                // normal one; failures with no response, such as a refused connection, are
                // rethrown.
                lResponse = e.Response as HttpWebResponse;
                if (lResponse == null)
                {
                    throw;
                }
            }
            using (lResponse)
            using (StreamReader lReader = new StreamReader(lResponse.GetResponseStream()))
            {
                pBody = lReader.ReadToEnd();
                return lResponse.StatusCode;
            }
        }

        [Fact]
        public void ServesHandlerResponsesAndErrorCodes()
        {
            string lPrefix = FreePrefix();
            string lBody;
            Handler lHandler = new Handler { mBody = "hello " };
            HttpServer lServer = new HttpServer();
            lServer.Start(lHandler, lPrefix);
            try
            {
                // A second Start with another prefix does not disturb the running server, and the
                // next requests still reach the first handler at the first prefix.
                lServer.Start(null, FreePrefix());
                Assert.Equal(HttpStatusCode.OK, Get(lPrefix + "path", out lBody));
                Assert.Equal("hello /path", lBody);
                lHandler.mBody = null;
                // With mBody null the handler throws, and the server answers 400.
                Assert.Equal(HttpStatusCode.BadRequest, Get(lPrefix, out lBody));
            }
            finally
            {
                lServer.Stop();
            }
            // After Stop nothing listens, so the request fails without a response and Get
            // rethrows.
            Assert.Throws<WebException>(() => Get(lPrefix, out lBody));

            // The server can be started again after Stop; with a null handler it answers 404.
            lServer.Start(null, lPrefix);
            try
            {
                Assert.Equal(HttpStatusCode.NotFound, Get(lPrefix, out lBody));
            }
            finally
            {
                lServer.Stop();
            }
        }
    }
}
