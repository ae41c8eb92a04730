/*
 * Mirrors the dynamic binding set, but resolves every entry point from "__Internal", the process
 * image itself, for builds where libopus is linked into the app. The create wrappers return the
 * sealed Static handle types, whose ReleaseHandle calls this class's destroy functions, so a
 * handle is freed through the same linkage that created it. The encode, decode and ctl wrappers
 * accept the base handle types and hold a reference on the handle for the length of each call.
 * Results and error codes pass through unchanged for callers to check.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using OpusSharp.Core.SafeHandlers;

namespace OpusSharp.Core;

public static class StaticNativeOpus
{
    /// <summary>
    /// Called from StaticOpusEncoderSafeHandle.ReleaseHandle; each pointer must be destroyed at
    /// most once.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "opus_encoder_destroy", ExactSpelling = true)]
    public static extern void opus_encoder_destroy(nint encoder);

    /// <summary>
    /// Called from StaticOpusDecoderSafeHandle.ReleaseHandle when the decoder handle is closed or
    /// finalized.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "opus_decoder_destroy", ExactSpelling = true)]
    public static extern void opus_decoder_destroy(nint decoder);

    /// <summary>
    /// The returned string belongs to the library and must not be freed.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "opus_get_version_string", ExactSpelling = true)]
    public static extern unsafe byte* opus_get_version_string();

    /// <summary>
    /// Returns zero on failure and writes the status through error.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "opus_encoder_create", ExactSpelling = true)]
    internal static extern unsafe nint opus_encoder_create_native(
        int Fs,
        int channels,
        int application,
        int* error);

    /// <summary>
    /// pcm holds frame_size samples per channel, interleaved; returns the packet size in bytes or a
    /// negative error.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "opus_encode_float", ExactSpelling = true)]
    internal static extern unsafe int opus_encode_float_native(
        nint encoder,
        float* pcm,
        int frame_size,
        byte* data,
        int max_data_bytes);

    /// <summary>
    /// Fixed-arity entry point with one int value, returning a libopus status code.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "opussharp_encoder_ctl_i", ExactSpelling = true)]
    internal static extern int opussharp_encoder_ctl_i_native(nint encoder,
        int request,
        int value);

    [DllImport("__Internal", EntryPoint = "opus_decoder_create", ExactSpelling = true)]
    internal static extern unsafe nint opus_decoder_create_native(
        int Fs,
        int channels,
        int* error);

    /// <summary>
    /// A null data pointer requests loss concealment; decode_fec is 0 or 1.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "opus_decode_float", ExactSpelling = true)]
    internal static extern unsafe int opus_decode_float_native(
        nint decoder,
        byte* data,
        int len,
        float* pcm,
        int frame_size,
        int decode_fec);

    /// <summary>
    /// Wraps the raw pointer in a StaticOpusEncoderSafeHandle, so closing it calls this class's
    /// opus_encoder_destroy; the handle object exists even when creation fails, so callers check
    /// *error first.
    /// </summary>
    public static unsafe StaticOpusEncoderSafeHandle
        opus_encoder_create(
            int Fs,
            int channels,
            int application,
            int* error)
    {
        // invoked turns true only once the native call has returned, so Free runs only after a
        // completed call.
        var invoked = false;
        var handle = default(StaticOpusEncoderSafeHandle);
        var nativeResult = default(nint);
        var marshaller =
            new SafeHandleMarshaller<StaticOpusEncoderSafeHandle>.ManagedToUnmanagedOut();
        try
        {
            nativeResult = StaticNativeOpus.
                opus_encoder_create_native(Fs, channels, application, error);
            invoked = true;
            // From here the handle owns the native encoder.
            marshaller.FromUnmanaged(nativeResult);
            handle = marshaller.ToManaged();
        }
        finally
        {
            if (invoked)
                marshaller.Free();
        }

        return handle;
    }

    // Binding for: int opus_encode_float(OpusEncoderSafeHandle st, float* pcm, int frame_size, byte* data, int max_data_bytes)
    public static unsafe int opus_encode_float(
        OpusEncoderSafeHandle st,
        float* pcm,
        int frame_size,
        byte* data,
        int max_data_bytes)
    {
        // FromManaged adds a reference that Free releases in finally, so the encoder cannot be
        // destroyed mid-call even if another thread closes the handle.
        var nativeResult = default(int);
        var marshaller = default(SafeHandleMarshaller<OpusEncoderSafeHandle>.ManagedToUnmanagedIn);
        try
        {
            // Throws ObjectDisposedException for a closed handle before native code is reached.
            marshaller.FromManaged(st);
            nativeResult = StaticNativeOpus.opus_encode_float_native(marshaller.ToUnmanaged(), pcm, frame_size, data, max_data_bytes);
        }
        finally
        {
            marshaller.Free();
        }

        return nativeResult;
    }

    // Binding for: int opussharp_encoder_ctl_i(OpusEncoderSafeHandle st, int request, int value)
    public static int opussharp_encoder_ctl_i(
        OpusEncoderSafeHandle st,
        int request,
        int value)
    {
        // Same reference bracket as encode; the status code is returned as is for the caller to
        // check.
        var nativeResult = default(int);
        var marshaller = default(SafeHandleMarshaller<OpusEncoderSafeHandle>.ManagedToUnmanagedIn);
        try
        {
            marshaller.FromManaged(st);
            nativeResult = StaticNativeOpus.opussharp_encoder_ctl_i_native(marshaller.ToUnmanaged(), request, value);
        }
        finally
        {
            marshaller.Free();
        }

        return nativeResult;
    }

    // Binding for: OpusDecoderSafeHandle opus_decoder_create(int Fs, int channels, int* error)
    public static unsafe StaticOpusDecoderSafeHandle opus_decoder_create(
        int Fs,
        int channels,
        int* error)
    {
        // Same pattern as encoder creation, producing a StaticOpusDecoderSafeHandle whose release
        // calls opus_decoder_destroy here.
        var invoked = false;
        var handle = default(StaticOpusDecoderSafeHandle);
        var nativeResult = default(nint);
        var marshaller =
            new SafeHandleMarshaller<StaticOpusDecoderSafeHandle>.ManagedToUnmanagedOut();
        try
        {
            nativeResult = StaticNativeOpus.
                opus_decoder_create_native(Fs, channels, error);
            invoked = true;
            // Attaches the returned pointer, possibly zero, to the handle made before the call.
            marshaller.FromUnmanaged(nativeResult);
            handle = marshaller.ToManaged();
        }
        finally
        {
            if (invoked)
                marshaller.Free();
        }

        return handle;
    }

    // Binding for: int opus_decode_float(OpusDecoderSafeHandle decoder, byte* data, int len, float* pcm, int frame_size, int decode_fec)
    public static unsafe int opus_decode_float(
        OpusDecoderSafeHandle decoder,
        byte* data,
        int len,
        float* pcm,
        int frame_size,
        int decode_fec)
    {
        // The decoder handle holds an added reference for the whole decode and releases it in
        // finally.
        var nativeResult = default(int);
        var marshaller = default(SafeHandleMarshaller<OpusDecoderSafeHandle>.ManagedToUnmanagedIn);
        try
        {
            // A closed handle throws here, so a disposed decoder never reaches native code.
            marshaller.FromManaged(decoder);
            nativeResult = StaticNativeOpus.opus_decode_float_native(marshaller.ToUnmanaged(), data, len, pcm, frame_size, decode_fec);
        }
        finally
        {
            marshaller.Free();
        }

        return nativeResult;
    }
}
