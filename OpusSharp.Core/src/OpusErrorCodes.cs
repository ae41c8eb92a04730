namespace OpusSharp.Core;

/// <summary>
/// libopus's return codes.
/// </summary>
public enum OpusErrorCodes
{
    /// <summary>
    /// Zero is success and every failure is negative, as in libopus.
    /// </summary>
    OPUS_OK = 0,
    OPUS_BAD_ARG = -1,
    OPUS_BUFFER_TOO_SMALL = -2,
    OPUS_INTERNAL_ERROR = -3,
    OPUS_INVALID_PACKET = -4,
    OPUS_UNIMPLEMENTED = -5,
    OPUS_INVALID_STATE = -6,
    OPUS_ALLOC_FAIL = -7
}
