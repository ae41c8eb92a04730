namespace OpusSharp.Core.Interfaces;

public interface IOpusEncoder : IDisposable
{
    /// <summary>
    /// Encodes frame_size samples per channel of pcm into data and returns the packet length.
    /// </summary>
    int Encode(Span<float> pcm, int frame_size, Span<byte> data, int max_data_bytes);

    /// <summary>
    /// Sends an integer encoder request (OPUS_SET_*) and returns the native result.
    /// </summary>
    int Ctl(EncoderCTL request, int value);
}
