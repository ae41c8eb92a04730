/*
 * Owns one native Opus decoder from the statically linked library and exposes decoding over spans.
 * The constructor creates the native state and throws OpusException on a negative error code.
 * Decode pins both spans, calls through StaticNativeOpus and turns negative results into
 * exceptions. Disposal closes the safe handle once, and any later call throws
 * ObjectDisposedException, as does a call after the handle was closed elsewhere.
 */
using OpusSharp.Core.Interfaces;
using OpusSharp.Core.SafeHandlers;

namespace OpusSharp.Core.Static;

public class OpusDecoder : IOpusDecoder
{
    protected OpusDecoderSafeHandle _handle;
    private bool _disposed = false;

    public unsafe OpusDecoder(int Fs, int channels)
    {
        int error = 0;
        this._handle = StaticNativeOpus.opus_decoder_create(Fs, channels, &error);
        CheckError(error);
    }

    /// <summary>
    /// Passes false so the safe handle is left alone; that handle has its own finalizer that frees
    /// the native decoder.
    /// </summary>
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
            // An empty span pins to a null pointer, which libopus treats as a lost packet to
            // conceal.
            fixed (byte* dataPtr = &data.GetPinnableReference())
            fixed (float* pcmPtr = &pcm.GetPinnableReference())
            {
                int result = StaticNativeOpus.opus_decode_float(
                    this._handle, dataPtr, len, pcmPtr, frame_size,
                    decode_fec ? 1 : 0);

                // Non-negative results are decoded samples per channel and are returned; negative
                // ones become OpusException.
                CheckError(result);
                return result;
            }
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (this._disposed) return;

        // Only the explicit Dispose path closes the handle; the flag below makes repeat calls
        // no-ops.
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
