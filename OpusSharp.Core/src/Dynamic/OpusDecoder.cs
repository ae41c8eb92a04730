/*
 * Wraps one native Opus decoder, created through NativeOpus, that decodes packets into float
 * samples. The constructor throws through CheckError when creation reports a negative error.
 * Decode first checks for disposal, then pins both spans and forwards to opus_decode_float.
 * Dispose closes the safe handle only on the explicit path, and any later Decode throws
 * ObjectDisposedException.
 */
using OpusSharp.Core.Interfaces;
using OpusSharp.Core.SafeHandlers;

namespace OpusSharp.Core.Dynamic;

/// <summary>
/// Decoder bound through the loaded "opus" library. It owns one native decoder through its safe
/// handle.
/// </summary>
public class OpusDecoder : IOpusDecoder
{
    protected OpusDecoderSafeHandle _handle;
    private bool _disposed = false;

    public unsafe OpusDecoder(int Fs, int channels)
    {
        int error = 0;
        this._handle = NativeOpus.opus_decoder_create(Fs, channels, &error);
        CheckError(error);
    }

    ~OpusDecoder()
    {
        this.Dispose(false);
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    ///<inheritdoc />
    public int Decode(Span<byte> data, int len, Span<float> pcm, int frame_size,
        bool decode_fec)
    {
        ThrowIfDisposed();
        unsafe
        {
            // Pinning keeps both buffers in place during the native call, and an empty span yields
            // a null pointer.
            fixed (byte* dataPtr = &data.GetPinnableReference())
            fixed (float* pcmPtr = &pcm.GetPinnableReference())
            {
                // len and frame_size are passed unchecked, so they must fit data and pcm. A
                // non-negative result is the number of decoded samples per channel.
                int result = NativeOpus.opus_decode_float(
                    this._handle, dataPtr, len, pcmPtr, frame_size,
                    decode_fec ? 1 : 0);

                CheckError(result);
                return result;
            }
        }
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
        if (error < 0)
            throw new OpusException(((OpusErrorCodes)error).ToString());
    }
}
