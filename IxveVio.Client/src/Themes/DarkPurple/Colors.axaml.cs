/*
 * Resource dictionary filled from its paired XAML markup in the constructor, which adds no entries
 * of its own.
 */
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.DarkPurple;

public class Colors : Avalonia.Controls.ResourceDictionary
{
    public Colors()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
