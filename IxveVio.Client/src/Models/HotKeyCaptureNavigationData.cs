/*
 * Positional record holding one hot key action view model and nothing else.
 */
using IxveVio.Client.ViewModels.Data;

namespace IxveVio.Client.Models;

public record HotKeyCaptureNavigationData(HotKeyActionDataViewModel HotKey);
