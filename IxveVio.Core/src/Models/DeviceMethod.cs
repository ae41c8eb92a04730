namespace IxveVio.Core.Models;

/// <summary>
/// One choice of an input preprocessor (denoiser, gain controller, echo canceller).
/// </summary>
public record DeviceMethod(string DenoiserName, string DenoiserId);
