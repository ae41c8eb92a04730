/*
 * Owns one native Opus encoder from the statically linked library and exposes encoding and integer
 * ctl requests. The constructor casts the application value to its integer code, creates the
 * native state and throws OpusException if the reported error is negative. Encode and Ctl reject
 * use after disposal, call through StaticNativeOpus and convert negative results into exceptions.
 * Dispose closes the safe handle once; the finalizer leaves closing to the handle's own finalizer.
 */
using OpusSharp.Core.Interfaces;
using OpusSharp.Core.SafeHandlers;

namespace OpusSharp.Core.Static;

public class OpusEncoder : IOpusEncoder
{
    protected OpusEncoderSafeHandle _handle;
    private bool _disposed = false;

    public unsafe OpusEncoder(int Fs, int channels, OpusPredefinedValues application)
    {
        int error = 0;
        this._handle = StaticNativeOpus.opus_encoder_create(Fs, channels, (int)application, &error);
        CheckError(error);
    }

    ~OpusEncoder()
    {
        this.Dispose(false);
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    ///<inheritdoc />
    public int Encode(Span<float> pcm, int frame_size, Span<byte> data,
        int max_data_bytes)
    {
        ThrowIfDisposed();
        unsafe
        {
            // Both spans stay pinned for the whole native call, so the GC cannot move them while
            // libopus reads pcm and writes data.
            fixed (float* pcmPtr = &pcm.GetPinnableReference())
            fixed (byte* dataPtr = &data.GetPinnableReference())
            {
                int result = StaticNativeOpus.opus_encode_float(
                    this._handle, pcmPtr, frame_size, dataPtr, max_data_bytes);

                // A non-negative result is the packet length in bytes; for example, 60 means
                // data[0..60] holds the packet.
                CheckError(result);
                return result;
            }
        }
    }

    ///<inheritdoc />
    public virtual int Ctl(EncoderCTL request, int value)
    {
        ThrowIfDisposed();
        // request is passed as its integer value; a negative status throws, and any other status
        // is returned.
        int result = StaticNativeOpus.opussharp_encoder_ctl_i(
            this._handle, (int)request, value);

        CheckError(result);
        return result;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (this._disposed) return;

        if (disposing && !this._handle.IsClosed)
        {
            this._handle.Close();
        }

        this._disposed = true;
    }

    protected virtual void ThrowIfDisposed()
    {
        // Also checks IsClosed, so a handle closed outside this class is rejected before its
        // pointer reaches native code.
        if (this._disposed || this._handle.IsClosed)
            throw new ObjectDisposedException(this.GetType().FullName);
    }

    /// <summary>
    /// Casting to OpusErrorCodes names the error; a code with no matching member prints as its
    /// number.
    /// </summary>
    protected static void CheckError(int error)
    {
        if (error < 0)
            throw new OpusException(((OpusErrorCodes)error).ToString());
    }
}
