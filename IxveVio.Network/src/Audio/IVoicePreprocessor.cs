namespace IxveVio.Network.Audio;

/// <summary>
/// Works on each captured 20 ms frame before it is measured and sent (a denoiser, a gain
/// controller, an echo canceller); played is the frame last sent to the speakers.
/// </summary>
public interface IVoicePreprocessor : IDisposable
{
    void Process(Span<float> frame, ReadOnlySpan<float> played);
}
