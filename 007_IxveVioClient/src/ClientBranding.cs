using System;

namespace IxveVio.Client;

public static class ClientBranding
{
    /// <summary>
    /// Parsed once at type initialization; a malformed literal would make Guid.Parse throw there.
    /// </summary>
    public static readonly Guid ZenralinThemeGuid = Guid.Parse("A1E2A000-0001-4000-8000-AE0A00000001");
    public static readonly Guid ZenralinBackgroundGuid = Guid.Parse("A1E2A000-0002-4000-8000-AE0A00000002");
}
