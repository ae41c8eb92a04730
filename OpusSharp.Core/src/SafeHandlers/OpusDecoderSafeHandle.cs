using Microsoft.Win32.SafeHandles;

namespace OpusSharp.Core.SafeHandlers;

/// <summary>
/// Owns a native decoder created through NativeOpus and destroys it there.
/// </summary>
public class OpusDecoderSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public OpusDecoderSafeHandle() : base(true)
    {
    }

    protected override bool ReleaseHandle()
    {
        NativeOpus.opus_decoder_destroy(this.handle);
        return true;
    }
}
