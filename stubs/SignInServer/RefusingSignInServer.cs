// Stand-in for the sign-in service, which is not rebuilt: an HTTP server on 127.0.0.1 that
// answers every login and token check with a refusal (401 and a plain-text reason).
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public sealed class RefusingSignInServer : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    private int _requests;

    public RefusingSignInServer(int port = 0)
    {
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
        using (var server = new RefusingSignInServer(args.Length > 0 ? int.Parse(args[0]) : 8765))
        {
            Console.WriteLine("Refusing every sign-in at " + server.Url + " (Enter to stop)");
            Console.ReadLine();
        }
    }
}
