// Stand-in for the sign-in and update service, which is not rebuilt: an HTTP server on
// 127.0.0.1 that answers every login and token check with a refusal (401 and a plain-text
// reason), and serves the files it is given (an update manifest and package) at their paths.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public sealed class RefusingSignInServer : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    private int _requests;

    private readonly string _files;

    /// <summary>With a folder, a GET for /a/b serves the folder's file a/b when there is one.</summary>
    public RefusingSignInServer(int port = 0, string files = null)
    {
        _files = files;
        if (port == 0) port = FreePort();
        Url = "http://127.0.0.1:" + port + "/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public string Url { get; }

    /// <summary>How many requests have been refused.</summary>
    public int Requests => _requests;

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private void Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = _listener.GetContext(); }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException) { return; }
            string file = _files == null ? null : System.IO.Path.Combine(_files, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
            if (context.Request.HttpMethod == "GET" && file != null && System.IO.File.Exists(file)
                && System.IO.Path.GetFullPath(file).StartsWith(System.IO.Path.GetFullPath(_files), StringComparison.Ordinal))
            {
                byte[] content = System.IO.File.ReadAllBytes(file);
                context.Response.StatusCode = 200;
                context.Response.ContentLength64 = content.Length;
                context.Response.OutputStream.Write(content, 0, content.Length);
                context.Response.Close();
                continue;
            }
            Interlocked.Increment(ref _requests);
            byte[] body = Encoding.UTF8.GetBytes("sign-in refused: this server accepts no credentials");
            context.Response.StatusCode = 401;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        _listener.Stop();
        _listener.Close();
    }

    private static void Main(string[] args)
    {
        using (var server = new RefusingSignInServer(args.Length > 0 ? int.Parse(args[0]) : 8765, args.Length > 1 ? args[1] : null))
        {
            Console.WriteLine("Refusing every sign-in at " + server.Url + (args.Length > 1 ? ", serving " + args[1] : "") + " (Enter to stop)");
            Console.ReadLine();
        }
    }
}
