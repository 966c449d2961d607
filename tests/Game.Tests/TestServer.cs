/*
 * Serves in-memory text files over HTTP on a free loopback port. The constructor picks the port,
 * starts the listener and leaves a background loop that answers each request from Files by its
 * path, with 200 and the body or with 404. Dispose closes the listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Game.Tests
{
    /// <summary>A file server on 127.0.0.1 for the remote config tests: serves the files it is given by path.</summary>
    public sealed class TestServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
        public string Root { get; }

        public TestServer()
        {
            // Port 0 lets the system choose a free port, which is released again before
            // HttpListener binds to it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Root = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Root + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose closes the listener, this await throws and the loop returns.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                // Keys have no leading slash, so a request for /config.json looks up
                // "config.json".
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                bool found;
                string body;
                lock (Files) found = Files.TryGetValue(path, out body);
                context.Response.StatusCode = found ? 200 : 404;
                byte[] bytes = Encoding.UTF8.GetBytes(found ? body : "not found");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
