/*
 * Resource dictionary whose entries come from its paired XAML, loaded on construction.
 */
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.Light
{
    public class Colors : Avalonia.Controls.ResourceDictionary
    {
        public Colors()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
