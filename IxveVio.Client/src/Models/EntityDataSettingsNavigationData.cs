/*
 * Positional record holding a single entity view model as its only property.
 */
using IxveVio.Client.ViewModels.Data;

namespace IxveVio.Client.Models;

public record EntityDataSettingsNavigationData(EntityDataViewModel Entity);
