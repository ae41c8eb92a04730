/*
 * Immutable positional record carrying one settings server; equality compares that member.
 */
namespace IxveVio.Client.Models;

public record EditServerNavigationData(Settings.Server Server);
