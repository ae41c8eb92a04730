/*
 * Positional record carrying one settings server, the same shape as the editing record.
 */
using IxveVio.Client.Models.Settings;

namespace IxveVio.Client.Models;

public record SelectedServerNavigationData(Server Server);
