// Stand-in for the telemetry endpoint: runs the loopback listener until Enter is pressed.
namespace TelemetryEndpoint;

public static class Program
{
    public static void Main(string[] args)
    {
        using var listener = new TelemetryListener(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
        Console.WriteLine($"Telemetry stand-in listening on {listener.Prefix}; Enter stops it.");
        Console.ReadLine();
    }
}
