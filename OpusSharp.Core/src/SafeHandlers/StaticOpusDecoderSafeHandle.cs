namespace OpusSharp.Core.SafeHandlers;

public partial class StaticOpusDecoderSafeHandle : OpusDecoderSafeHandle
{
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
