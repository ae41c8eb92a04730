/*
 * Turns an exception into a serializable record and nests its InnerException chain as further
 * records, one level for each inner exception.
 */
namespace IxveVio.Core.Diagnostics;

/// <summary>
/// A crash log: the exception that ended the program, with its inner exceptions.
/// </summary>
public sealed class ExceptionLogsStructure
{
    public DateTimeOffset Time { get; set; }
    public string? Version { get; set; }
    public string Type { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string? StackTrace { get; set; }
    public ExceptionLogsStructure? InnerException { get; set; }

    /// <summary>
    /// Only the outermost record gets Version, because the recursive call passes none. Each level
    /// takes its own Time from DateTimeOffset.Now.
    /// </summary>
    public static ExceptionLogsStructure From(Exception exception, string? version = null) => new()
    {
        Time = DateTimeOffset.Now,
        Version = version,
        Type = exception.GetType().FullName ?? exception.GetType().Name,
        Message = exception.Message,
        StackTrace = exception.StackTrace,
        InnerException = exception.InnerException is { } inner ? From(inner) : null
    };
}
