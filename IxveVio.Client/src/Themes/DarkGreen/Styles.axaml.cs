using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.DarkGreen;

/// <summary>
/// Style set for the DarkGreen theme. Its selectors and setters come from the paired Styles.axaml.
/// </summary>
public class Styles : Avalonia.Styling.Styles
{
    [global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "Compiled XAML does not require trimming. This suppression is a no-op, but is required due to trimming analyzer limitations.")]
    [global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL3050:RequiresDynamicCode", Justification = "Compiled XAML does not require trimming. This suppression is a no-op, but is required due to trimming analyzer limitations.")]
    private static void InitializeComponent(Styles __) => AvaloniaXamlLoader.Load(__);
    public Styles()
    {
        // Without this load, the instance holds no styles.
        InitializeComponent(this);
    }
}
