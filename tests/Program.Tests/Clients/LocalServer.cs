/*
 * Gives the client tests a one-shot HTTP endpoint. The constructor picks a port and starts an
 * HttpListener on it. It then launches a background task that serves the first request, records
 * its parts into the properties and writes the fixed answer. The tests read the properties after
 * their awaited call returns, and Dispose closes the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Program.Tests.Clients
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 (a free port) that answers one request with the given status and
    /// body and keeps what it received.
    /// </summary>
    sealed class LocalServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public string BaseUrl { get; }
        public string Method { get; private set; }
        public string PathAndQuery { get; private set; }
        public string Authorization { get; private set; }
        public string ContentType { get; private set; }
        public string Body { get; private set; }

        public LocalServer(int status, string responseBody)
        {
            // Port 0 lets the system choose a free port; it is read and then released so the
            // HttpListener can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            // Not awaited; the properties are set before the response is written and closed, so a
            // client that has received its answer finds them filled.
            _ = Task.Run(async () =>
            {
                HttpListenerContext context = await _listener.GetContextAsync();
                Method = context.Request.HttpMethod;
                PathAndQuery = context.Request.Url.PathAndQuery;
                Authorization = context.Request.Headers["Authorization"];
                ContentType = context.Request.ContentType;
                using (var reader = new StreamReader(context.Request.InputStream)) Body = reader.ReadToEnd();
                byte[] bytes = Encoding.UTF8.GetBytes(responseBody);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            });
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
