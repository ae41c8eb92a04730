/*
 * Public encoder that chooses static or dynamic native binding once, in the constructor, and
 * forwards encoding and ctl requests to that inner encoder. Passing true or false forces a
 * linkage; null uses OpusRuntime's platform default.
 */
using OpusSharp.Core.Interfaces;

namespace OpusSharp.Core;

public class OpusEncoder : IOpusEncoder
{
    protected IOpusEncoder _encoder;

    public OpusEncoder(int fs, int channels, OpusPredefinedValues application,
        bool? useStaticImports = default)
    {
        bool doStaticImports = OpusRuntime.ShouldUseStaticImports(useStaticImports);

        this._encoder = doStaticImports
            ? new Static.OpusEncoder(fs, channels, application)
            : new Dynamic.OpusEncoder(fs, channels, application);
    }

    public void Dispose()
    {
        this._encoder.Dispose();
        GC.SuppressFinalize(this);
    }

    ///<inheritdoc />
    public int Encode(Span<float> pcm, int frame_size, Span<byte> data,
        int max_data_bytes)
    {
        return _encoder.Encode(pcm, frame_size, data, max_data_bytes);
    }

    ///<inheritdoc />
    public int Ctl(EncoderCTL request, int value)
    {
        // Forwarded unchanged, so whether a failing request throws depends on the inner
        // implementation.
        return _encoder.Ctl(request, value);
    }
}
