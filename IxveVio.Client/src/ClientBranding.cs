/*
 * Holds fixed Guid identifiers for themes and backgrounds in static read-only fields, so every
 * reader gets the same values, which are created once when the class first initializes.
 */
namespace IxveVio.Client;

/// <summary>
/// Static, so its fields are reached through the class name and no instance can be created.
/// </summary>
public static class ClientBranding
{
    /// <summary>
    /// Parsed once at type initialization; a malformed literal would make Guid.Parse throw there.
    /// </summary>
    public static readonly Guid ZenralinThemeGuid = Guid.Parse("A1E2A000-0001-4000-8000-AE0A00000001");
    public static readonly Guid ZenralinBackgroundGuid = Guid.Parse("A1E2A000-0002-4000-8000-AE0A00000002");
    public static readonly Guid DarkThemeGuid = Guid.Parse("A1E2A000-0001-4000-8000-AE0A00000011");
    public static readonly Guid DarkGreenThemeGuid = Guid.Parse("A1E2A000-0001-4000-8000-AE0A00000012");
    public static readonly Guid DarkPurpleThemeGuid = Guid.Parse("A1E2A000-0001-4000-8000-AE0A00000013");
    public static readonly Guid LightThemeGuid = Guid.Parse("A1E2A000-0001-4000-8000-AE0A00000014");
    public static readonly Guid NoBackgroundGuid = Guid.Empty;
}
