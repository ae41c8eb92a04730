/*
 * Style collection populated at construction from its paired XAML markup.
 */
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.DarkPurple
{
    public class Styles : Avalonia.Styling.Styles
    {
        public Styles()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
