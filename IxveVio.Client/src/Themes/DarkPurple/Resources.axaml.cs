/*
 * DarkPurple theme resources, loaded from the paired Resources.axaml.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Themes.DarkPurple;

public class Resources : ResourceDictionary
{
    public Resources()
    {
        // Without this load the dictionary stays empty.
        AvaloniaXamlLoader.Load(this);
    }
}
