namespace IxveVio.Core.Diagnostics;

/// <summary>
/// The crash log of older versions: the date and the exception's whole text.
/// </summary>
public sealed class LegacyExceptionLogsStructure
{
    public string? Date { get; set; }
    public string? Exception { get; set; }
}
