// Stand-in for the telemetry endpoint (it can't be had here): a loopback HTTP listener that keeps
// every request it receives and answers dumps with a TelemetryDumpResponse.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;
using IxveVio.Core.Telemetry;

namespace TelemetryEndpoint;

public sealed record ReceivedRequest(string Path, string Body);

public sealed class TelemetryListener : IDisposable
{
    private readonly HttpListener _listener = new();

    /// <param name="prefix">Where to listen, such as http://127.0.0.1:5080/.</param>
    public TelemetryListener(string prefix)
    {
        Prefix = prefix;
        _listener.Prefixes.Add(prefix);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public string Prefix { get; }
    public ConcurrentQueue<ReceivedRequest> Received { get; } = new();

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            var path = context.Request.Url!.AbsolutePath.Trim('/');
            Received.Enqueue(new ReceivedRequest(path, await reader.ReadToEndAsync()));
            Console.WriteLine($"{context.Request.HttpMethod} /{path}: {Received.Last().Body}");
            var answer = path == "dumps"
                ? JsonSerializer.Serialize(new TelemetryDumpResponse { Id = Guid.NewGuid().ToString(), Message = "Crash report received." },
                    TelemetryJsonContext.Default.TelemetryDumpResponse)
                : "{}";
            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }
}
