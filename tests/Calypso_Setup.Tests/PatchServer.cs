/*
 * Runs an HttpListener on the given prefix and uses a background thread to answer each request
 * with the bytes of the matching file under a root folder, logging every requested path in arrival
 * order. The constructor starts listening before it starts the thread, so requests can be made as
 * soon as it returns. Dispose closes the listener, which makes the blocked GetContext throw and
 * ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace Calypso_Setup.Tests
{
    // Serves a folder over HTTP on localhost, the stand-in for the patch server, and records the paths asked for.
    public sealed class PatchServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string rootFolder;
        private readonly List<string> requests = new List<string>();

        public PatchServer(string rootFolder, string prefix)
        {
            this.rootFolder = rootFolder;
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public List<string> Requests
        {
            // Hands back a copy taken under the same lock the serving thread appends under, so a
            // test can read it while requests are still arriving.
            get { lock (requests) { return new List<string>(requests); } }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose has closed the listener, and returning here
                    // lets the background thread end.
                    return;
                }

                // Answer with the file at the asked path, or 404
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                lock (requests)
                {
                    requests.Add(path);
                }
                string file = Path.Combine(rootFolder, path);
                if (File.Exists(file))
                {
                    byte[] data = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
