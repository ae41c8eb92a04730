using OpusSharp.Core.Interfaces;
using OpusSharp.Core.SafeHandlers;

namespace OpusSharp.Core.Dynamic;

/// <summary>
/// Encoder bound through the loaded "opus" library. It owns one native encoder through its safe
/// handle.
/// </summary>
public class OpusEncoder : IOpusEncoder
{
    protected OpusEncoderSafeHandle _handler;
    private bool _disposed = false;

    public unsafe OpusEncoder(int Fs, int channels, OpusPredefinedValues application)
    {
        int error = 0;
        this._handler = NativeOpus.opus_encoder_create(Fs, channels, (int)application, &error);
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
            fixed (float* pcmPtr = &pcm.GetPinnableReference())
            fixed (byte* dataPtr = &data.GetPinnableReference())
            {
                int result = NativeOpus.opus_encode_float(
                    this._handler, pcmPtr, frame_size, dataPtr, max_data_bytes);

                CheckError(result);
                return result;
            }
        }
    }

    ///<inheritdoc />
    public virtual int Ctl(EncoderCTL intrinsic, int value)
    {
        ThrowIfDisposed();
        int result = NativeOpus.opussharp_encoder_ctl_i(
            this._handler, (int)intrinsic, value);

        CheckError(result);
        return result;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (this._disposed) return;

        if (disposing && !this._handler.IsClosed)
        {
            this._handler.Close();
        }

        this._disposed = true;
    }

    protected virtual void ThrowIfDisposed()
    {
        if (this._disposed || this._handler.IsClosed)
            throw new ObjectDisposedException(this.GetType().FullName);
    }

    protected static void CheckError(int error)
    {
        if (error < 0)
            throw new OpusException(((OpusErrorCodes)error).ToString());
    }
}
