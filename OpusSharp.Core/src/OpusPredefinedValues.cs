namespace OpusSharp.Core;

/// <summary>
/// libopus's application modes.
/// </summary>
public enum OpusPredefinedValues
{
    OPUS_APPLICATION_VOIP = 2048,
    OPUS_APPLICATION_AUDIO = 2049,
    OPUS_APPLICATION_RESTRICTED_LOWDELAY = 2051
}
