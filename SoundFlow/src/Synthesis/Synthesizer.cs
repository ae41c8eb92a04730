using SoundFlow.Abstracts;
using SoundFlow.Midi.Interfaces;
using System.Runtime.CompilerServices;

namespace SoundFlow.Synthesis;

/// <summary>
/// Represents a SoundComponent responsible for rendering audio from musical data (notes, controls, and patches).
/// </summary>
public sealed partial class Synthesizer : SoundComponent, IMidiControllable
{
    /// <summary>
    /// Forwards an MPE event to the note pool, passing true as the fixed second argument; inlining
    /// is disabled for this call.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void ProcessMpeEvent(object b) => MusicalNotePool.ProcessMpeEvent(b, true);
}
