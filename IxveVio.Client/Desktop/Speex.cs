/*
 * Wraps libspeexdsp's preprocessor and echo canceller as voice preprocessors for the desktop
 * pipeline. Each instance creates its native state once, sized to the pipeline's frame size and
 * sample rate, and frees it in Dispose. Process converts the float frame to 16-bit samples in a
 * reused buffer, runs the native call, and writes the result back into the same frame in place.
 */
using System.Runtime.InteropServices;
using IxveVio.Network.Audio;

namespace IxveVio.Client.Desktop;

/// <summary>
/// The desktop start's preprocessors: Speex's denoiser and gain controller and its echo canceller,
/// from the system's libspeexdsp.
/// </summary>
internal static class Speex
{
    /// <summary>
    /// The library name used by every import below and by the load check in Program.
    /// </summary>
    public const string Library = "libspeexdsp.so.1";
    /// <summary>
    /// Request codes passed to the native ctl calls.
    /// </summary>
    private const int SetDenoise = 0;
    private const int SetAgc = 2;
    private const int SetEchoSamplingRate = 24;

    [DllImport(Library)]
    private static extern nint speex_preprocess_state_init(int frameSize, int samplingRate);

    [DllImport(Library)]
    private static extern int speex_preprocess_ctl(nint state, int request, ref int value);

    [DllImport(Library)]
    private static extern int speex_preprocess_run(nint state, short[] frame);

    [DllImport(Library)]
    private static extern void speex_preprocess_state_destroy(nint state);

    [DllImport(Library)]
    private static extern nint speex_echo_state_init(int frameSize, int filterLength);

    [DllImport(Library)]
    private static extern int speex_echo_ctl(nint state, int request, ref int value);

    [DllImport(Library)]
    private static extern void speex_echo_cancellation(nint state, short[] recorded, short[] played, short[] output);

    [DllImport(Library)]
    private static extern void speex_echo_state_destroy(nint state);

    /// <summary>
    /// Scales floats in -1..1 to shorts and clamps, so 1.5 gives 32767 instead of wrapping. It
    /// reads target.Length samples, so the input span must hold at least a full frame.
    /// </summary>
    private static void ToShorts(ReadOnlySpan<float> samples, short[] target)
    {
        for (var i = 0; i < target.Length; i++)
            target[i] = (short)Math.Clamp(samples[i] * short.MaxValue, short.MinValue, short.MaxValue);
    }

    /// <summary>
    /// The inverse of ToShorts: 16384 becomes about 0.5. It writes samples.Length values into
    /// target.
    /// </summary>
    private static void ToFloats(short[] samples, Span<float> target)
    {
        for (var i = 0; i < samples.Length; i++)
            target[i] = samples[i] / (float)short.MaxValue;
    }

    /// <summary>
    /// Speex's preprocessor with its denoiser or its automatic gain control switched on.
    /// </summary>
    public sealed class Preprocessor : IVoicePreprocessor
    {
        /// <summary>
        /// Native state is created per instance in the field initializer, before the constructor
        /// switches features on or off.
        /// </summary>
        private readonly nint _state = speex_preprocess_state_init(VoicePipeline.FrameSize, VoicePipeline.SampleRate);
        private readonly short[] _frame = new short[VoicePipeline.FrameSize];

        /// <summary>
        /// Both flags are set explicitly, so whichever feature was not asked for is switched off.
        /// </summary>
        public Preprocessor(bool denoise, bool gainControl)
        {
            var on = denoise ? 1 : 0;
            speex_preprocess_ctl(_state, SetDenoise, ref on);
            on = gainControl ? 1 : 0;
            speex_preprocess_ctl(_state, SetAgc, ref on);
        }

        /// <summary>
        /// The played signal is ignored here; only the recorded frame is processed.
        /// </summary>
        public void Process(Span<float> frame, ReadOnlySpan<float> played)
        {
            ToShorts(frame, _frame);
            speex_preprocess_run(_state, _frame);
            ToFloats(_frame, frame);
        }

        public void Dispose() => speex_preprocess_state_destroy(_state);
    }

    /// <summary>
    /// Takes what was played out of what was recorded (100 ms filter).
    /// </summary>
    public sealed class EchoCanceller : IVoicePreprocessor
    {
        /// <summary>
        /// The filter length is a tenth of the sample rate in samples, which is 100 ms; at 48000 Hz
        /// that would be 4800 samples.
        /// </summary>
        private readonly nint _state = speex_echo_state_init(VoicePipeline.FrameSize, VoicePipeline.SampleRate / 10);
        private readonly short[] _recorded = new short[VoicePipeline.FrameSize];
        private readonly short[] _played = new short[VoicePipeline.FrameSize];
        private readonly short[] _output = new short[VoicePipeline.FrameSize];

        public EchoCanceller()
        {
            var rate = VoicePipeline.SampleRate;
            speex_echo_ctl(_state, SetEchoSamplingRate, ref rate);
        }

        /// <summary>
        /// The recorded and played frames are taken sample for sample as the same span of time, and
        /// the echo-free output replaces the recorded frame.
        /// </summary>
        public void Process(Span<float> frame, ReadOnlySpan<float> played)
        {
            ToShorts(frame, _recorded);
            ToShorts(played, _played);
            speex_echo_cancellation(_state, _recorded, _played, _output);
            ToFloats(_output, frame);
        }

        public void Dispose() => speex_echo_state_destroy(_state);
    }
}
