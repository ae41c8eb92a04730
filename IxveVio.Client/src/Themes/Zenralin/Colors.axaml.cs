using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.Zenralin;

/// <summary>
/// Zenralin colour resources, defined only under the Dark theme variant in Colors.axaml.
/// </summary>
public class Colors : ResourceDictionary
{
    public Colors()
    {
        // Fills this dictionary from the XAML. Without it, no colour keys resolve.
        AvaloniaXamlLoader.Load(this);
    }
}
