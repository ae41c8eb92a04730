using IxveVio.Client.ViewModels.Data;

namespace IxveVio.Client.ViewModels.Modals;

/// <summary>
/// The selected entity's volume and local mute.
/// </summary>
public sealed class EntityDataSettingsViewModel(EntityDataViewModel entityData)
{
    public EntityDataViewModel EntityData { get; } = entityData;
}
