/*
 * Resource dictionary whose entries are loaded from its paired XAML when constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.DarkGreen;

public class Resources : ResourceDictionary
{
    public Resources()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
