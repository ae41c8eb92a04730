namespace IxveVio.Client.Models;

/// <summary>
///     The data used for navigation to the voice session.
/// </summary>
/// <param name="Ip">The ip address to connect to.</param>
/// <param name="Port">The port to connect to.</param>
/// <param name="ServerDisplayName">Display name of connected server.</param>
public record VoiceStartNavigationData(string Ip, int Port, string ServerDisplayName = "");
