using SoundFlow.Abstracts;
using System.Runtime.CompilerServices;

namespace SoundFlow.Synthesis;

public sealed partial class Synthesizer
{
    /// <summary>
    /// Writes nothing into the buffer, so the component adds no sound to the chain.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void GenerateAudio(Span<float> buffer, int channels)
    {

    }
}
