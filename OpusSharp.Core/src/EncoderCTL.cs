namespace OpusSharp.Core;

/// <summary>
/// Integer encoder requests, with libopus's request numbers.
/// </summary>
public enum EncoderCTL
{
    OPUS_SET_BITRATE = 4002,
    OPUS_SET_PACKET_LOSS_PERC = 4014
}
