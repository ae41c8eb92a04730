/*
 * Wraps a network entity for the participant list. IsMuted and IsDeafened combine the entity's own
 * flags with the server's, and Volume forwards each change to the pipeline by entity id.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using IxveVio.Network.Audio;
using IxveVio.Network.World;

namespace IxveVio.Maui.Models;

/// <summary>
/// Another entity of the voice session, with its own volume (0 to 2) for this user.
/// </summary>
public partial class ParticipantModel(IxveVioNetworkEntity participant, VoicePipeline pipeline) : ObservableObject
{
    /// <summary>
    /// Starts at 1, but the pipeline is told only on the first set.
    /// </summary>
    private float _volume = 1f;

    public IxveVioNetworkEntity? Participant { get; } = participant;
    public bool IsSpeaking => Participant!.Speaking;
    public bool IsMuted => Participant!.Muted || Participant.ServerMuted;
    public bool IsDeafened => Participant!.Deafened || Participant.ServerDeafened;

    public float Volume
    {
        get => _volume;
        set
        {
            _volume = value;
            pipeline.SetVolume(Participant!.Id, value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// An empty property name raises a change for every property at once.
    /// </summary>
    public void Refresh() => OnPropertyChanged(string.Empty);
}
