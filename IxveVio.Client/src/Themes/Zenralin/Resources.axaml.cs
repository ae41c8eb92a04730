/*
 * Resource dictionary filled from its paired XAML markup when constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.Zenralin;

public class Resources : ResourceDictionary
{
    public Resources()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
