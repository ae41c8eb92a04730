using System.CommandLine;
using System.Text.Json;
using System.Text.RegularExpressions;
using IxveVio.Core.Diagnostics;
using IxveVio.Network.Servers;
using IxveVio.Server.Runtime.Commands;

namespace IxveVio.Server.Runtime;

public enum LogType
{
    Debug,
    Info,
    Warning,
    Error
}

/// <summary>
/// The server program: loads ServerProperties.json, starts the server and runs the console
/// commands. A host (the desktop client's Host Server page) can run it in-process through Start,
/// Execute and TriggerStop, and read its lines through LogWritten.
/// </summary>
public static partial class Program
{
    public const string PropertiesPath = "ServerProperties.json";
    public const string CrashLogsFolder = "CrashLogs";
    private static readonly Lock ConsoleLock = new();
    private static TaskCompletionSource? _stopped;

    public static IxveVioServer? Server { get; private set; }
    public static RootCommand? Commands { get; private set; }
    public static event Action<string>? LogWritten;

    public static async Task Main()
    {
        // Writes the log as the process dies; ReportLastCrash shows it on the next start.
        AppDomain.CurrentDomain.UnhandledException += (_, e) => WriteCrashLog((Exception)e.ExceptionObject);
        Console.CancelKeyPress += (_, e) =>
        {
            // Cancelling keeps the process alive so that TriggerStop can tell the clients and
            // complete the task Main awaits.
            e.Cancel = true;
            _ = TriggerStop();
        };
        var stopped = Start();
        // A background thread, so a blocked ReadLine never keeps the process from exiting. The
        // loop ends once Server is null or input closes.
        new Thread(() =>
        {
            while (Server is not null && Console.ReadLine() is { } line)
                Execute(line);
        }) { IsBackground = true }.Start();
        await stopped;
    }

    /// <summary>
    /// Loads the properties (writing the defaults when the file is missing), starts the server and
    /// builds the commands. The task ends when the server has stopped.
    /// </summary>
    public static Task Start(string propertiesPath = PropertiesPath)
    {
        // The last crash is reported before the properties load, so it shows even when loading
        // fails.
        ReportLastCrash(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(propertiesPath))!, CrashLogsFolder));
        var properties = LoadProperties(propertiesPath);
        var server = new IxveVioServer(properties);
        server.Start();
        // Created only after server.Start succeeds. RunContinuationsAsynchronously keeps awaiters
        // from running on TriggerStop's thread.
        _stopped = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Commands = CreateRootCommand(server);
        Server = server;
        Log(LogType.Info, ConsoleColor.Green,
            $"\"{properties.Name}\" listening on {properties.BindAddress}:{server.ServerManager.LocalPort}.");
        return _stopped.Task;
    }

    public static RootCommand CreateRootCommand(IxveVioServer server) => new("IxveVio server console")
    {
        new DeafenCommand(),
        new KickCommand(),
        new ListCommand(),
        new MuteCommand(),
        new SetDescriptionCommand(),
        new SetNameCommand(),
        new StopCommand(),
        new SetPositionCommand(server.IxveVioPlayers),
        new SetTitleCommand(server.IxveVioPlayers),
        new SetWorldIdCommand(server.IxveVioPlayers, server.IxveVioWorlds),
        new UndeafenCommand(server.IxveVioPlayers),
        new UnmuteCommand(server.IxveVioPlayers)
    };

    /// <summary>
    /// Runs one console line. A fully quoted argument loses its quotes here; quotes inside an
    /// argument are left for NameQuoting.
    /// </summary>
    public static void Execute(string line)
    {
        if (Commands is null) return;
        // For example, kick "Player One" gives the tokens kick and Player One, while name"x y"
        // stays one token with its quotes.
        var tokens = Tokens().Matches(line)
            .Select(m => Regex.IsMatch(m.Value, "^\"[^\"]*\"$") ? m.Value[1..^1] : m.Value)
            .ToArray();
        // A blank line gives no tokens and runs nothing.
        if (tokens.Length == 0) return;
        var result = Commands.Parse(tokens);
        // Parse errors are logged as warnings and no command runs.
        if (result.Errors.Count > 0)
        {
            foreach (var error in result.Errors)
                Log(LogType.Warning, ConsoleColor.Yellow, error.Message);
            return;
        }

        result.Invoke();
    }

    /// <summary>
    /// Stops the server and ends the task Start returned.
    /// </summary>
    public static Task TriggerStop() => Task.Run(() =>
    {
        var server = Server;
        // Cleared first so a second call, or the console loop, sees no server; only the first call
        // stops it.
        Server = null;
        Commands = null;
        if (server is null) return;
        server.Stop();
        Log(LogType.Info, ConsoleColor.Green, "Server stopped.");
        _stopped?.TrySetResult();
    });

    public static void Log(LogType type, ConsoleColor color, string message)
    {
        // Trailing whitespace is trimmed so each message ends the line cleanly.
        var line = $"[{DateTime.Now:HH:mm:ss}] [{type}] {message.TrimEnd()}";
        // The lock keeps one line's colour from bleeding into another thread's line; LogWritten is
        // raised outside it.
        lock (ConsoleLock)
        {
            Console.ForegroundColor = color;
            Console.WriteLine(line);
            Console.ResetColor();
        }

        LogWritten?.Invoke(line);
    }

    public static ServerPropertiesStructure LoadProperties(string path)
    {
        // A file holding JSON null yields the defaults without being rewritten; invalid JSON
        // throws.
        if (File.Exists(path))
            return JsonSerializer.Deserialize(File.ReadAllText(path),
                       ServerPropertiesStructureGenerationContext.Default.ServerPropertiesStructure)
                   ?? new ServerPropertiesStructure();
        // For a missing file, the defaults are written so they can be edited before the next
        // start.
        var properties = new ServerPropertiesStructure();
        File.WriteAllText(path, JsonSerializer.Serialize(properties,
            ServerPropertiesStructureGenerationContext.Default.ServerPropertiesStructure));
        return properties;
    }

    public static string WriteCrashLog(Exception exception, string folder = CrashLogsFolder)
    {
        Directory.CreateDirectory(folder);
        // Milliseconds in the name keep two crashes in the same second apart.
        var path = Path.Combine(folder, $"crash-{DateTime.Now:yyyyMMdd-HHmmss-fff}.json");
        File.WriteAllText(path, JsonSerializer.Serialize(ExceptionLogsStructure.From(exception, IxveVioServer.Version),
            CrashLogGenerationContext.Default.ExceptionLogsStructure));
        return path;
    }

    /// <summary>
    /// Reads a crash log of either structure; a legacy one becomes its date and text.
    /// </summary>
    public static ExceptionLogsStructure ReadCrashLog(string path)
    {
        var json = File.ReadAllText(path);
        var log = JsonSerializer.Deserialize(json, CrashLogGenerationContext.Default.ExceptionLogsStructure);
        // A legacy log reads with an empty Type, which sends it to the fallback below.
        if (!string.IsNullOrEmpty(log?.Type)) return log;
        var legacy = JsonSerializer.Deserialize(json, CrashLogGenerationContext.Default.LegacyExceptionLogsStructure);
        return new ExceptionLogsStructure
        {
            Time = DateTimeOffset.TryParse(legacy?.Date, out var time) ? time : File.GetLastWriteTime(path),
            Message = legacy?.Exception ?? string.Empty
        };
    }

    private static void ReportLastCrash(string folder)
    {
        if (!Directory.Exists(folder)) return;
        // The newest file by write time; it is reported on every start while the file stays.
        var last = Directory.GetFiles(folder, "*.json").Select(f => new FileInfo(f))
            .MaxBy(f => f.LastWriteTimeUtc);
        if (last is null) return;
        var log = ReadCrashLog(last.FullName);
        Log(LogType.Warning, ConsoleColor.Yellow,
            $"The server crashed on {log.Time:g}: {log.Type} {log.Message} (log {last.Name})");
    }

    /// <summary>
    /// A token is a run of quoted parts, non-space characters and stray quotes, so spaces inside
    /// quotes do not split it.
    /// </summary>
    [GeneratedRegex("(?:\"[^\"]*\"|[^\\s\"]+|\")+")]
    private static partial Regex Tokens();
}
