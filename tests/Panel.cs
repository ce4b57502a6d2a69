/*
 * Serves HTTP on a free loopback port from a background thread. Each request is recorded as its
 * unescaped path, followed by a space and the body when there is one, and is answered from a
 * path-to-text map. Tests fill Answers and Status before triggering calls, then poll Requests
 * through WaitFor. Dispose closes the listener, which ends the serving loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Launch.Tests
{
    // A web panel on 127.0.0.1 for the tests: answers each path with what the test hands it, and keeps what it was sent.
    public class Panel : IDisposable
    {
        public string Url;
        /// <summary>
        /// Keys are unescaped absolute paths such as /Launcher/update.php; query strings are not
        /// part of the key.
        /// </summary>
        public Dictionary<string, string> Answers = new Dictionary<string, string>();
        /// <summary>
        /// Applies only to paths found in Answers; any other path gets 404 with an empty body.
        /// </summary>
        public int Status = 200;
        public ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public HttpListener listener = new HttpListener();

        public Panel()
        {
            // Binding to port 0 lets the OS choose a free port, which is read and then released so
            // HttpListener can take it.
            TcpListener free = new TcpListener( IPAddress.Loopback, 0 );
            free.Start();
            int port = ( (IPEndPoint) free.LocalEndpoint ).Port;
            free.Stop();
            Url = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add( Url + "/" );
            listener.Start();
            new Thread( Serve ) { IsBackground = true }.Start();
        }

        public void Serve()
        {
            // GetContext throws once Dispose closes the listener, and the empty catch lets the
            // thread end quietly; any other exception ends serving the same way.
            try
            {
                while ( true )
                {
                    HttpListenerContext context = listener.GetContext();
                    string path = Uri.UnescapeDataString( context.Request.Url.AbsolutePath );
                    string body = new StreamReader( context.Request.InputStream ).ReadToEnd();
                    // For example, a POST of message=hello to /Launcher/Dis.php is stored as
                    // "/Launcher/Dis.php message=hello".
                    Requests.Enqueue( body.Length > 0 ? path + " " + body : path );
                    bool known = Answers.TryGetValue( path, out string text );
                    byte[] answer = Encoding.UTF8.GetBytes( known ? text : "" );
                    context.Response.StatusCode = known ? Status : 404;
                    context.Response.OutputStream.Write( answer, 0, answer.Length );
                    context.Response.Close();
                }
            }
            catch ( Exception )
            {
            }
        }

        public bool WaitFor( string request )
        {
            // Polls 100 times at 100 ms, so it gives up after about ten seconds; the match is
            // against the whole recorded string, body included.
            for ( int i = 0; i < 100; i++ )
            {
                if ( Requests.Contains( request ) )
                {
                    return true;
                }
                Thread.Sleep( 100 );
            }
            return false;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
