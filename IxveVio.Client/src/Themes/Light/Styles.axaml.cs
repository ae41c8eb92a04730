/*
 * Style collection filled from its paired XAML markup on construction.
 */
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.Light;

public class Styles : Avalonia.Styling.Styles
{
    public Styles()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
