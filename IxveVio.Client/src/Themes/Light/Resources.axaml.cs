/*
 * Resource dictionary whose entries come from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.Light
{
    public partial class Resources : ResourceDictionary
    {
        public Resources()
        {
            // Fills this dictionary from that markup when constructed.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
