/*
 * Hot-key service for iOS whose Initialize and Dispose overrides do nothing.
 */
using IxveVio.Client.Services;

namespace IxveVio.Client.iOS;

public class NativeHotKeyService : HotKeyService
{
    public override void Initialize() { }
    public override void Dispose() { }
}
