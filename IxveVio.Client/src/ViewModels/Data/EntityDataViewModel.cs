using CommunityToolkit.Mvvm.ComponentModel;
using IxveVio.Network.Audio;
using IxveVio.Network.World;

namespace IxveVio.Client.ViewModels.Data;

/// <summary>
/// Another entity of the voice session, with this user's volume and local mute for it.
/// </summary>
public partial class EntityDataViewModel(IxveVioNetworkEntity entity, VoicePipeline pipeline) : ObservableObject
{
    private bool _localMuted;
    private float _volume = 1f;

    public IxveVioNetworkEntity Entity { get; } = entity;
    public string Name => Entity.Name;
    public bool Visible => Entity.Visible;
    public bool Speaking => Entity.Speaking;
    public bool Deafened => Entity.Deafened;
    public bool ServerMuted => Entity.ServerMuted;
    public bool ServerDeafened => Entity.ServerDeafened;

    /// <summary>
    /// Muted by itself or, locally, by this user; setting it sets the local mute.
    /// </summary>
    public bool Muted
    {
        get => Entity.Muted || _localMuted;
        set
        {
            _localMuted = value;
            pipeline.SetLocalMute(Entity.Id, value);
            OnPropertyChanged();
        }
    }

    public float Volume
    {
        get => _volume;
        set
        {
            _volume = value;
            pipeline.SetVolume(Entity.Id, value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The entity changed on the server.
    /// </summary>
    public void Refresh() => OnPropertyChanged(string.Empty);
}
