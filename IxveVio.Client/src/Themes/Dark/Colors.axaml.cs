/*
 * Resource dictionary whose entries are filled from its paired XAML markup on construction.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.Dark;

public class Colors : ResourceDictionary
{
    public Colors()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
