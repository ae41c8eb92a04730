namespace OpusSharp.Core.SafeHandlers;

public partial class StaticOpusEncoderSafeHandle : OpusEncoderSafeHandle
{
    /// <summary>
    /// Destroys through "__Internal" so the destroy matches the binding that created the encoder.
    /// Returning true reports success.
    /// </summary>
    protected override bool ReleaseHandle()
    {
        StaticNativeOpus.opus_encoder_destroy(this.handle);
        return true;
    }
}
