using Microsoft.Win32.SafeHandles;

namespace OpusSharp.Core.SafeHandlers;

/// <summary>
/// Owns a native encoder created through NativeOpus and destroys it there.
/// </summary>
public class OpusEncoderSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public OpusEncoderSafeHandle() : base(true)
    {
    }

    protected override bool ReleaseHandle()
    {
        NativeOpus.opus_encoder_destroy(this.handle);
        return true;
    }
}
