using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.Zenralin;

/// <summary>
/// Zenralin colour resources, defined only under the Dark theme variant in Colors.axaml.
/// </summary>
public class Colors : ResourceDictionary
{
    [global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "Compiled XAML does not require trimming. This suppression is a no-op, but is required due to trimming analyzer limitations.")]
    [global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL3050:RequiresDynamicCode", Justification = "Compiled XAML does not require trimming. This suppression is a no-op, but is required due to trimming analyzer limitations.")]
    private static void InitializeComponent(Colors __) => AvaloniaXamlLoader.Load(__);
    public Colors()
    {
        // Fills this dictionary from the XAML. Without it, no colour keys resolve.
        InitializeComponent(this);
    }
}
