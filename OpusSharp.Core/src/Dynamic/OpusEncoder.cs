/*
 * Wraps one native Opus encoder, created through NativeOpus, that encodes float samples into
 * packets and takes integer requests. The constructor passes application as its numeric enum value
 * and throws when creation reports a negative error. Encode and Ctl check for disposal first, then
 * forward to the native call and throw OpusException on any negative result. Dispose closes the
 * handle only when called explicitly, and any later call throws ObjectDisposedException.
 */
using OpusSharp.Core.Interfaces;
using OpusSharp.Core.SafeHandlers;

namespace OpusSharp.Core.Dynamic;

/// <summary>
/// Encoder bound through the loaded "opus" library. It owns one native encoder through its safe
/// handle.
/// </summary>
public class OpusEncoder : IOpusEncoder
{
    protected OpusEncoderSafeHandle _handle;
    private bool _disposed = false;

    public unsafe OpusEncoder(int Fs, int channels, OpusPredefinedValues application)
    {
        int error = 0;
        this._handle = NativeOpus.opus_encoder_create(Fs, channels, (int)application, &error);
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
            // Pinning keeps both buffers in place for the native call, and an empty span yields a
            // null pointer.
            fixed (float* pcmPtr = &pcm.GetPinnableReference())
            fixed (byte* dataPtr = &data.GetPinnableReference())
            {
                // max_data_bytes is passed unchecked and must not exceed data.Length. A
                // non-negative result is the number of bytes written.
                int result = NativeOpus.opus_encode_float(
                    this._handle, pcmPtr, frame_size, dataPtr, max_data_bytes);

                CheckError(result);
                return result;
            }
        }
    }

    ///<inheritdoc />
    public virtual int Ctl(EncoderCTL request, int value)
    {
        ThrowIfDisposed();
        int result = NativeOpus.opussharp_encoder_ctl_i(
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
        if (this._disposed || this._handle.IsClosed)
            throw new ObjectDisposedException(this.GetType().FullName);
    }

    protected static void CheckError(int error)
    {
        // A code with no OpusErrorCodes member is printed as its number.
        if (error < 0)
            throw new OpusException(((OpusErrorCodes)error).ToString());
    }
}
