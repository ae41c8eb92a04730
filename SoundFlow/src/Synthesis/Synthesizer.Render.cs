/*
 * Supplies the synthesizer's override for filling an interleaved audio buffer.
 */
using SoundFlow.Abstracts;

namespace SoundFlow.Synthesis;

public sealed partial class Synthesizer
{
    protected override void GenerateAudio(Span<float> buffer, int channels)
    {

    }
}
