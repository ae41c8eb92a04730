/*
 * Adds shorthand setters to any IOpusEncoder; each forwards one integer to Ctl with a fixed
 * request code, so results and errors follow that encoder's Ctl.
 */
using OpusSharp.Core.Interfaces;

namespace OpusSharp.Core.Extensions;

public static class OpusEncoderExtensions
{
    public static void SetBitRate(this IOpusEncoder encoder, int bitrateInBitsPerSecond)
        => encoder.Ctl(EncoderCTL.OPUS_SET_BITRATE, bitrateInBitsPerSecond);

    public static void SetPacketLostPercent(this IOpusEncoder encoder, int packetLostPercentage)
        => encoder.Ctl(EncoderCTL.OPUS_SET_PACKET_LOSS_PERC, packetLostPercentage);
}
