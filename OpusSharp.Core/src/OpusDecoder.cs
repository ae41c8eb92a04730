/*
 * Public decoder that picks the static or dynamic implementation once, at construction, and
 * forwards every call to it. A non-null useStaticImports overrides the platform default; null
 * leaves the choice to OpusRuntime.
 */
using OpusSharp.Core.Interfaces;

namespace OpusSharp.Core;

public class OpusDecoder : IOpusDecoder
{
    protected IOpusDecoder _decoder;

    public OpusDecoder(int fs, int channels, bool? useStaticImports = default)
    {
        bool doStaticImports = OpusRuntime.ShouldUseStaticImports(useStaticImports);

        this._decoder = doStaticImports
            ? new Static.OpusDecoder(fs, channels)
            : new Dynamic.OpusDecoder(fs, channels);
    }

    public void Dispose()
    {
        this._decoder.Dispose();
        GC.SuppressFinalize(this);
    }

    ///<inheritdoc />
    public int Decode(Span<byte> data, int len, Span<float> pcm, int frame_size,
        bool decode_fec)
    {
        return _decoder.Decode(data, len, pcm, frame_size, decode_fec);
    }
}
