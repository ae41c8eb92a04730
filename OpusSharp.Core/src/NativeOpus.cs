/*
 * Binds the libopus C API by name from a native library called "opus", resolved at run time. The
 * raw imports take and return bare nint pointers. The public wrappers below turn those pointers
 * into safe handles, so a managed handle owns each native encoder or decoder and cannot be
 * released while a call is using it. Create reports failure through an error code written via the
 * error pointer. Encode, decode and ctl return a count or a negative libopus error code unchanged,
 * and leave checking to the caller.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using OpusSharp.Core.SafeHandlers;

namespace OpusSharp.Core;

public static class NativeOpus
{
    /// <summary>
    /// Frees the state from opus_encoder_create; each pointer may be passed at most once and must
    /// not be used afterwards.
    /// </summary>
    [DllImport("opus", EntryPoint = "opus_encoder_destroy", ExactSpelling = true)]
    public static extern void opus_encoder_destroy(nint encoder);

    [DllImport("opus", EntryPoint = "opus_decoder_destroy", ExactSpelling = true)]
    public static extern void opus_decoder_destroy(nint decoder);

    /// <summary>
    /// Returns a pointer to a NUL-terminated string owned by the library; callers read it but never
    /// free it.
    /// </summary>
    [DllImport("opus", EntryPoint = "opus_get_version_string", ExactSpelling = true)]
    public static extern unsafe byte* opus_get_version_string();

    /// <summary>
    /// error receives a libopus status code, and the returned pointer is zero when creation fails.
    /// </summary>
    [DllImport("opus", EntryPoint = "opus_encoder_create", ExactSpelling = true)]
    internal static extern unsafe nint opus_encoder_create_native(
        int Fs,
        int channels,
        int application,
        int* error);

    /// <summary>
    /// frame_size counts samples per channel, so pcm holds frame_size times channels interleaved
    /// floats; returns the bytes written to data, at most max_data_bytes, or a negative error.
    /// </summary>
    [DllImport("opus", EntryPoint = "opus_encode_float", ExactSpelling = true)]
    internal static extern unsafe int opus_encode_float_native(
        nint encoder,
        float* pcm,
        int frame_size,
        byte* data,
        int max_data_bytes);

    /// <summary>
    /// Takes exactly one int value, unlike the variadic opus_encoder_ctl, so it can be declared
    /// with plain int parameters; returns a libopus status code.
    /// </summary>
    [DllImport("opus", EntryPoint = "opussharp_encoder_ctl_i", ExactSpelling = true)]
    internal static extern int opussharp_encoder_ctl_i_native(nint encoder,
        int request,
        int value);

    [DllImport("opus", EntryPoint = "opus_decoder_create", ExactSpelling = true)]
    internal static extern unsafe nint opus_decoder_create_native(
        int Fs,
        int channels,
        int* error);

    /// <summary>
    /// Returns decoded samples per channel or a negative error; decode_fec is 0 or 1, and a null
    /// data pointer asks libopus to conceal a lost frame.
    /// </summary>
    [DllImport("opus", EntryPoint = "opus_decode_float", ExactSpelling = true)]
    internal static extern unsafe int opus_decode_float_native(
        nint decoder,
        byte* data,
        int len,
        float* pcm,
        int frame_size,
        int decode_fec);

    /// <summary>
    /// The Out marshaller builds the handle object before the call, then attaches the returned
    /// pointer to it even when that pointer is zero, so callers must check *error before using the
    /// handle.
    /// </summary>
    public static unsafe OpusEncoderSafeHandle
        opus_encoder_create(
            int Fs,
            int channels,
            int application,
            int* error)
    {
        var invoked = false;
        var handle = default(OpusEncoderSafeHandle);
        var nativeResult = default(nint);
        var marshaller =
            new SafeHandleMarshaller<OpusEncoderSafeHandle>.ManagedToUnmanagedOut();
        try
        {
            nativeResult = NativeOpus.opus_encoder_create_native(Fs, channels, application, error);
            // Set only after the native call returns, so the finally block frees the marshaller
            // only when the call actually ran.
            invoked = true;
            // Attaches the raw pointer to the pre-built handle; from here the handle owns the
            // native state.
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
        // FromManaged adds a reference to the safe handle and Free drops it, so a concurrent Close
        // or finalizer cannot destroy the native encoder while the raw pointer is in use; the
        // finally keeps the count balanced even if the call throws.
        var nativeResult = default(int);
        var marshaller = default(SafeHandleMarshaller<OpusEncoderSafeHandle>.ManagedToUnmanagedIn);
        try
        {
            // Throws if the handle is already closed, before any native code runs.
            marshaller.FromManaged(st);
            nativeResult = NativeOpus.opus_encode_float_native(marshaller.ToUnmanaged(), pcm, frame_size, data, max_data_bytes);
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
        // Same add-ref and release bracket as opus_encode_float, applied to a ctl request; the
        // status is returned as is.
        var nativeResult = default(int);
        var marshaller = default(SafeHandleMarshaller<OpusEncoderSafeHandle>.ManagedToUnmanagedIn);
        try
        {
            marshaller.FromManaged(st);
            nativeResult = NativeOpus.opussharp_encoder_ctl_i_native(marshaller.ToUnmanaged(), request, value);
        }
        finally
        {
            marshaller.Free();
        }

        return nativeResult;
    }

    // Binding for: OpusDecoderSafeHandle opus_decoder_create(int Fs, int channels, int* error)
    public static unsafe OpusDecoderSafeHandle opus_decoder_create(
        int Fs,
        int channels,
        int* error)
    {
        // Same creation pattern as opus_encoder_create: a failed create still yields a handle
        // object, so *error must be checked.
        var invoked = false;
        var handle = default(OpusDecoderSafeHandle);
        var nativeResult = default(nint);
        var marshaller =
            new SafeHandleMarshaller<OpusDecoderSafeHandle>.ManagedToUnmanagedOut();
        try
        {
            nativeResult = NativeOpus.opus_decoder_create_native(Fs, channels, error);
            invoked = true;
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
        // Holds a reference on the decoder handle for the length of the decode and releases it in
        // finally.
        var nativeResult = default(int);
        var marshaller = default(SafeHandleMarshaller<OpusDecoderSafeHandle>.ManagedToUnmanagedIn);
        try
        {
            marshaller.FromManaged(decoder);
            nativeResult = NativeOpus.opus_decode_float_native(marshaller.ToUnmanaged(), data, len, pcm, frame_size, decode_fec);
        }
        finally
        {
            marshaller.Free();
        }

        return nativeResult;
    }
}
