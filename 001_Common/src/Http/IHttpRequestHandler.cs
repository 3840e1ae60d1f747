/*
 * Handles one HttpListener request context passed in by the caller.
 */
using System.Net;

namespace Common.Http
{
    public interface IHttpRequestHandler
    {
        void Handle(HttpListenerContext pContext);
    }
}
