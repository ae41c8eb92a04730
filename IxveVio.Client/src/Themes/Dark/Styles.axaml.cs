/*
 * Style collection whose entries are filled from its paired XAML markup when the object is
 * constructed.
 */
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.Dark;

public class Styles : Avalonia.Styling.Styles
{
    public Styles()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
