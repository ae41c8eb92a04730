extern alias ServerProgram;

using System.Text;
using ServerProgram::IxveVio.Server.Runtime;

namespace IxveVio.Client.Services;

/// <summary>
/// Runs the server program in-process for the Host Server page, with its properties file beside
/// the settings, and keeps its log lines.
/// </summary>
public sealed class ServerHost(string settingsFolder)
{
    private readonly StringBuilder _log = new();
    private Task? _stopped;

    public string PropertiesPath { get; } = Path.Combine(settingsFolder, "Server", Program.PropertiesPath);
    public bool IsHosting => _stopped is { IsCompleted: false };

    public string Log
    {
        get
        {
            lock (_log) return _log.ToString();
        }
    }

    /// <summary>
    /// A log line came, or the server started or stopped; raised on any thread.
    /// </summary>
    public event Action? Changed;

    public void Start()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(PropertiesPath)!);
        Program.LogWritten += OnLog;
        try
        {
            _stopped = Program.Start(PropertiesPath);
        }
        catch
        {
            Program.LogWritten -= OnLog;
            throw;
        }

        _stopped.ContinueWith(_ =>
        {
            Program.LogWritten -= OnLog;
            Changed?.Invoke();
        });
        Changed?.Invoke();
    }

    public Task Stop() => Program.TriggerStop();

    /// <summary>
    /// The properties file as text, written with the defaults when missing.
    /// </summary>
    public string ReadProperties()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(PropertiesPath)!);
        Program.LoadProperties(PropertiesPath);
        return File.ReadAllText(PropertiesPath);
    }

    private void OnLog(string line)
    {
        lock (_log) _log.AppendLine(line);
        Changed?.Invoke();
    }
}
