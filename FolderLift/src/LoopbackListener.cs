/*
 * Runs a one-shot HTTP server on the loopback address at a port the OS picks, waiting on a
 * background task for a single browser request and keeping its query string. The constructor binds
 * and starts the listener, so Port is readable as soon as Start returns. Callers poll Done, then
 * read Query or Error, and pass Query to QueryValue to get one parameter.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace FolderLift {

    // One-shot HTTP callback server on the loopback interface.
    public sealed class LoopbackListener : IDisposable {
        readonly TcpListener listener;

        public int Port { get; private set; }

        public volatile bool Done;
        public string Query = "";
        public string Error = "";

        LoopbackListener() {
            // Port 0 asks the OS for any free port; the real one is read back from LocalEndpoint.
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public static LoopbackListener Start(string okHtml, string errorHtml, int timeoutSeconds) {
            var l = new LoopbackListener();
            Task.Run(() => l.Run(okHtml, errorHtml, timeoutSeconds));
            return l;
        }

        void Run(string okHtml, string errorHtml, int timeoutSeconds) {
            try {
                DateTime deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
                // Done is volatile, so a Dispose on another thread ends this loop within one 200
                // ms sleep.
                while (!Done && DateTime.UtcNow < deadline) {
                    // Polling Pending instead of blocking on Accept lets the loop keep checking
                    // the deadline and Done.
                    if (!listener.Pending()) { System.Threading.Thread.Sleep(200); continue; }
                    using (var client = listener.AcceptTcpClient())
                    using (NetworkStream s = client.GetStream()) {
                        s.ReadTimeout = 5000;
                        var buf = new byte[8192];
                        int n;
                        try { n = s.Read(buf, 0, buf.Length); } catch (IOException) { n = 0; }
                        // A connection that sends nothing before it closes or times out is no
                        // redirect, so the wait goes on.
                        if (n <= 0) continue;
                        string req = Encoding.ASCII.GetString(buf, 0, n);
                        string line = req.Split('\n')[0]; // "GET /path?query HTTP/1.1"
                        // For example, "GET /cb?code=x HTTP/1.1" yields "/cb?code=x"; a line with
                        // no space falls back to "/".
                        string path = line.Split(' ').Length > 1 ? line.Split(' ')[1] : "/";
                        // Favicon probes get a 404 and do not end the wait.
                        if (path.StartsWith("/favicon")) { Respond(s, 404, ""); continue; }
                        int qi = path.IndexOf('?');
                        Query = qi >= 0 ? path.Substring(qi + 1) : "";
                        // Any "error=" in the query, in any case, selects errorHtml, but Query is
                        // still recorded.
                        bool ok = Query.IndexOf("error=", StringComparison.OrdinalIgnoreCase) < 0;
                        Respond(s, 200, ok ? okHtml : errorHtml);
                        Done = true;
                    }
                }
                // Error is set to "timeout" only when the deadline passes; after a Dispose it
                // stays "".
                if (!Done) Error = "timeout";
                Done = true;
            } catch (Exception ex) {
                Error = ex.Message;
                Done = true;
            } finally {
                try { listener.Stop(); } catch { }
            }
        }

        static void Respond(Stream s, int code, string html) {
            byte[] body = Encoding.UTF8.GetBytes(html);
            // Content-Length is the UTF-8 byte count, not the character count.
            string head = "HTTP/1.1 " + code + (code == 200 ? " OK" : " Not Found") + "\r\n" +
                "Content-Type: text/html; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            byte[] hb = Encoding.ASCII.GetBytes(head);
            s.Write(hb, 0, hb.Length);
            s.Write(body, 0, body.Length);
            s.Flush();
        }

        public static string QueryValue(string query, string name) {
            foreach (var p in (query ?? "").Split('&')) {
                int i = p.IndexOf('=');
                // A pair with no '=' or an empty name is skipped, and a missing name returns "".
                // '+' becomes a space before percent-decoding, so "a+b%21" gives "a b!".
                if (i > 0 && string.Equals(p.Substring(0, i), name, StringComparison.OrdinalIgnoreCase))
                    return Uri.UnescapeDataString(p.Substring(i + 1).Replace('+', ' '));
            }
            return "";
        }

        public void Dispose() {
            Done = true;
            try { listener.Stop(); } catch { }
        }
    }
}
