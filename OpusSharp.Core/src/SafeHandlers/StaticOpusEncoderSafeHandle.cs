namespace OpusSharp.Core.SafeHandlers;

/// <summary>
/// Represents a safe handle for static Opus encoder operations.
/// </summary>
/// <remarks>This class extends <see cref="OpusEncoderSafeHandle"/> and is used for a static Opus encoder instance.
/// This class is sealed and cannot be inherited further.</remarks>
public sealed class StaticOpusEncoderSafeHandle : OpusEncoderSafeHandle
{
    /// <summary>
    /// Initializes a new instance of <see cref="StaticOpusEncoderSafeHandle" />.
    /// </summary>
    public StaticOpusEncoderSafeHandle()
    {
    }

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
