using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// An HTTP server on a free loopback port, for the jobs that talk to the backend: each request is
/// answered with the status and body that the test's function gives for it.
/// </summary>
public sealed class LocalServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly Func<HttpListenerRequest, (int, string)> answer;

    public string Url { get; }

    public LocalServer(Func<HttpListenerRequest, (int, string)> answer)
    {
        this.answer = answer;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        try
        {
            while (true)
            {
                var context = listener.GetContext();
                var (status, body) = answer(context.Request);
                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
        catch (Exception)
        {
        }
    }

    public void Dispose()
    {
        listener.Close();
    }
}
