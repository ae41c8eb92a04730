/*
 * Style collection whose entries come from its XAML markup, loaded when constructed.
 */
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.DarkGreen;

public class Styles : Avalonia.Styling.Styles
{
    public Styles()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
