using SoundFlow.Abstracts;
using SoundFlow.Midi.Interfaces;

namespace SoundFlow.Synthesis;

/// <summary>
/// Represents a SoundComponent responsible for rendering audio from musical data (notes, controls, and patches).
/// </summary>
public sealed partial class Synthesizer : SoundComponent, IMidiControllable
{
    /// <summary>
    /// Forwards an MPE event to the note pool, passing true as the fixed second argument.
    /// </summary>
    internal void ProcessMpeEvent(object evt) => MusicalNotePool.ProcessMpeEvent(evt, true);
}
