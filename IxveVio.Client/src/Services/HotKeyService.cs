using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using IxveVio.Client.Models.Settings;

namespace IxveVio.Client.Services;

/// <summary>
/// The desktop hotkeys: keys pressed in the main window become the actions they are bound to.
/// A platform without keys (the iOS start) overrides Initialize and Dispose.
/// </summary>
public class HotKeyService : IDisposable
{
    private Action<Key>? _capture;

    /// <summary>
    /// The window whose keys are watched.
    /// </summary>
    public TopLevel? Target { get; set; }

    /// <summary>
    /// The keybinds, read when a key comes (the action's key name).
    /// </summary>
    public Func<IReadOnlyDictionary<HotKeyAction, string>> Bindings { get; set; } = () => new Dictionary<HotKeyAction, string>();

    /// <summary>
    /// An action's key went down (true) or up (false).
    /// </summary>
    public event Action<HotKeyAction, bool>? ActionChanged;

    public virtual void Initialize()
    {
        Target?.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
        Target?.AddHandler(InputElement.KeyUpEvent, OnKeyUp, RoutingStrategies.Tunnel);
    }

    public virtual void Dispose()
    {
        Target?.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
        Target?.RemoveHandler(InputElement.KeyUpEvent, OnKeyUp);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The next key pressed goes to onKey instead of to an action (null cancels).
    /// </summary>
    public void CaptureNextKey(Action<Key>? onKey) => _capture = onKey;

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (_capture is { } capture)
        {
            _capture = null;
            e.Handled = true;
            capture(e.Key);
            return;
        }

        Raise(e.Key, true);
    }

    private void OnKeyUp(object? sender, KeyEventArgs e) => Raise(e.Key, false);

    private void Raise(Key key, bool pressed)
    {
        foreach (var (action, bound) in Bindings())
            if (bound == key.ToString())
                ActionChanged?.Invoke(action, pressed);
    }
}
