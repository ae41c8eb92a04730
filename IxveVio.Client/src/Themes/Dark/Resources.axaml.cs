/*
 * A resource dictionary whose entries are loaded from its paired XAML file when it is constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.Dark;

public class Resources : ResourceDictionary
{
    public Resources()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
