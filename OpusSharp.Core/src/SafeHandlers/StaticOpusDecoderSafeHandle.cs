namespace OpusSharp.Core.SafeHandlers;

/// <summary>
/// Provides a safe handle for static opus decoders.
/// </summary>
public sealed class StaticOpusDecoderSafeHandle : OpusDecoderSafeHandle
{
    /// <summary>
    /// Initializes a new instance of <see cref="StaticOpusDecoderSafeHandle" />.
    /// </summary>
    public StaticOpusDecoderSafeHandle()
    {
    }

    /// <summary>
    /// Destroys through "__Internal" so the destroy matches the binding that created the decoder.
    /// Returning true reports success.
    /// </summary>
    protected override bool ReleaseHandle()
    {
        StaticNativeOpus.opus_decoder_destroy(this.handle);
        return true;
    }
}
