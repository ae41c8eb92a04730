namespace OpusSharp.Core.Interfaces;

public interface IOpusDecoder : IDisposable
{
    /// <summary>
    /// Decodes len bytes of data into pcm and returns the samples per channel.
    /// </summary>
    int Decode(Span<byte> data, int len, Span<float> pcm, int frame_size, bool decode_fec);
}
