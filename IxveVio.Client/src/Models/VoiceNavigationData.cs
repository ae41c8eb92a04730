/*
 * Positional record carrying one service instance as its only init-only property.
 */
using IxveVio.Client.Services;

namespace IxveVio.Client.Models;

public record VoiceNavigationData(IxveVioService IxveVioService);
