using System.Buffers;
using System.Diagnostics;
using SoundFlow.Abstracts;
using SoundFlow.Enums;
using SoundFlow.Midi.Interfaces;
using SoundFlow.Midi.Structs;
using SoundFlow.Structs;
using SoundFlow.Synthesis.MidiEvents;

namespace SoundFlow.Synthesis;

/// <summary>
/// A polyphonic synthesizer <see cref="SoundComponent"/> that generates audio based on MIDI events and synthesis components.
/// </summary>
public sealed partial class Synthesizer : SoundComponent, IMidiControllable
{
    /// <summary>
    /// Processes the event. MPE events are immediately applied to the channel, while other events are queued to be processed during the next audio generation cycle.
    /// </summary>
    /// <param name="evt">The audio event to process.</param>
    internal void ProcessMpeEvent(AudioEvent evt)
    {
        var channel = _channels[evt.ChannelNumber];
        switch (evt.EventType)
        {
            case AudioEventType.MpeStrPressureSensitivity:
                channel.MpeState.StrSensitivity = evt.Value;
                break;
            
            case AudioEventType.MpeFrqPressureSensitivity:
                channel.MpeState.FrqSensitivity = evt.Value;
                break;
            
            case AudioEventType.MpeAmpPressureSensitivity:
                channel.MpeState.AmpSensitivity = evt.Value;
                break;
            
            // Only the low 7 bits are used, so 0 gives -2, 64 gives 0 and 127 gives 1.96875.
            case AudioEventType.MpeStrPressureRange:
                // Pitch bend value comes from -2 to 2 semitones
                // So, the adequate value would be 4 / 128, or 0.03125
                // And we center -64 pitch bend to get from -2 to 2   
                channel.MpeState.StrRange = (evt.Value & 0b01111111) * 0.03125f - 2;
                break;
            
            // Only the low 7 bits are used, so 0 gives -2.4, 64 gives 0 and 127 gives 2.3625.
            case AudioEventType.MpeFrqPressureRange:
                // Pitch bend value comes from -2.4 to 2.4 semitones
                // So, the adequate value would be 4.8 / 128, or 0.0375
                // And we center -64 pitch bend to get from -2.4 to 2.4   
                channel.MpeState.FrqRange = (evt.Value & 0b01111111) * 0.0375f - 2.4f;
                break;
            
            case AudioEventType.MpeAmpPressureRange:
                // The value is not masked here, so 64 gives 5 and 128 gives 10.
                channel.MpeState.AmpRange = evt.Value / 12.8f;
                break;
            
            case AudioEventType.SetChannelPressure:
                // Dividing by 127.5 keeps the top value 127 just below 1, at about 0.996.
                channel.Pressure = evt.Value / 127.5f;
                break;
            
            case AudioEventType.TimbreBrightness:
                channel.MpeState.Brightness = evt.Value / 64f; // Max value of ~2
                break;

            case AudioEventType.ChannelPitchBend:
                // 65536 / 25 gives 2621.44 steps per unit, so the full 16-bit range spans about 25
                // units.
                var valueRange = (ushort.MaxValue + 1) / 25f;
                // The value is centred near 32767.5, so 0 gives about -12.5, 65535 about 12.5, and
                // 32768 about -0.0002.
                channel.PitchBend = (evt.Value - ushort.MaxValue / 2f - 1) / valueRange;
                break;
                
            default:
                // Events with a sample rate other than the current format are dropped and only
                // traced, never queued.
                if (Format.SampleRate == evt.SampleRate)
                    _eventQueue.Enqueue(evt);
                else
                    Trace.WriteLine("Note is expired and was not added to the queue.");
                break;
        }
    }
    
    /// <summary>
    /// Generates audio based on the current state of the synthesizer, including resolving events, updating voices, and applying effects.
    /// </summary>
    /// <param name="buffer">The buffer to fill with generated audio data.</param>
    /// <param name="channels">The number of audio channels to generate.</param>
    protected sealed override unsafe void GenerateAudio(Span<float> buffer, int channels)
    {
        // Queued events are applied before any voice renders, so their effect shows in this block.
        ResolveEvents(_lastProcessTime);

        // Get the voices state and sample count corresponding to buffer length.
        var voicesLength = 0;
        foreach (var channel in _channels)
        {
            voicesLength += channel.Length;
        }

        // Get the audio buffer and curve buffer.
        var audioBuffer = ArrayPool<float>.Shared.Rent(buffer.Length * voicesLength);
        audioBuffer.AsSpan().Clear();
        
        // Each voice gets three curve values, laid out in the same voice order as the audio
        // slices.
        var curveBuffer = ArrayPool<float>.Shared.Rent(3 * voicesLength);
        curveBuffer.AsSpan().Clear();

        var activeNotesCount = 0;
        EventLogger?.LogEvent($"Settings: {voicesLength}");

        // Render all synthesizer sub-components to the audio buffer.
        var index = 0;
        float sampleToDeltaTimeFactor = 1f / _sampleRate;
        double processTime = _lastProcessTime;
        foreach (var channel in _channels)
        {
            // Index counts voices rather than channels, so each channel starts after the voices of
            // the channels before it.
            fixed (float* audioPtr = &audioBuffer[index * buffer.Length])
                fixed (float* curvePtr = &curveBuffer[index * 3])
                {
                    var active = channel.ResolveVoices(new Span<float>(audioPtr, buffer.Length * channel.Length),
                        new Span<float>(curvePtr, 3 * channel.Length),
                        processTime, sampleToDeltaTimeFactor);
                    activeNotesCount += active;
                    index += channel.Length;
                }
        }

        // Process the audio buffer with effects.
        if (activeNotesCount > 0)
        {
            var copies = ArrayPool<float>.Shared.Rent(buffer.Length);
            for (var i = 0; i < voicesLength; i++)
            {
                // Each voice slice goes through the effects on its own, and the result is written
                // back to the same slice.
                audioBuffer.AsSpan(buffer.Length * i, buffer.Length).CopyTo(copies);
                ProcessEffects(copies.AsSpan(0, buffer.Length), channels);
                copies.AsSpan(0, buffer.Length).CopyTo(audioBuffer.AsSpan(buffer.Length * i, buffer.Length));
            }

            ArrayPool<float>.Shared.Return(copies);
        }

        // Copy samples from all sub-components to the output-buffer.
        for (var i = 0; i < voicesLength; i++)
        {
            // Samples are added to the existing contents of buffer, so the voices mix onto
            // whatever the caller already put there.
            for (var sample = 0; sample < buffer.Length; sample++)
            {
                buffer[sample] += audioBuffer[sample + buffer.Length * i];
            }
        }

        // Both rented arrays go back to the pool on every call. The rent size grows with the block
        // length times the voice count.
        ArrayPool<float>.Shared.Return(audioBuffer);
        ArrayPool<float>.Shared.Return(curveBuffer);
    }
}
