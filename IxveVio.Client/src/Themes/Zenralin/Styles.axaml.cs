/*
 * Style collection whose entries come from its paired XAML markup.
 */
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.Zenralin
{
    public class Styles : Avalonia.Styling.Styles
    {
        public Styles()
        {
            // Fills this collection from the matching XAML during construction.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
