namespace IxveVio.Maui.Models;

/// <summary>
/// Asks the host to start the voice service for VCService's server.
/// </summary>
public sealed record StartServiceMSG;

/// <summary>
/// Asks the host to stop the voice service.
/// </summary>
public sealed record StopServiceMSG;
