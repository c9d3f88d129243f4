using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BelviLix.Tests
{
    /// <summary> Serves the given texts by path on a free loopback port until disposed. </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LoopbackServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Prefix = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Prefix { get; }
        public Dictionary<string, string> Files { get; } = new Dictionary<string, string>();

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var context = listener.GetContext();
                    string text;
                    lock (Files)
                        Files.TryGetValue(context.Request.Url.AbsolutePath, out text);
                    context.Response.StatusCode = text == null ? 404 : 200;
                    var body = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        public void Dispose() => listener.Close();
    }
}
