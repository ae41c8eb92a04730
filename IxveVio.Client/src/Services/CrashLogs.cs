extern alias ServerProgram;

using ServerProgram::IxveVio.Server.Runtime;

namespace IxveVio.Client.Services;

/// <summary>
/// Writes the crash log of an exception that ends the client, as the server program does, into
/// CrashLogs beside the settings.
/// </summary>
public static class CrashLogs
{
    private static Exception? _written;

    public static string FolderOf(string settingsFolder) => Path.Combine(settingsFolder, Program.CrashLogsFolder);

    public static void Write(string settingsFolder, Exception exception)
    {
        if (ReferenceEquals(_written, exception)) return;
        _written = exception;
        Program.WriteCrashLog(exception, FolderOf(settingsFolder));
    }
}
