/*
 * Resource dictionary filled at construction from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.DarkGreen
{
    public class Colors : ResourceDictionary
    {
        public Colors()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
