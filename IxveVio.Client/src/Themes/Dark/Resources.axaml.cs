using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Data;
using Avalonia.Platform;

namespace IxveVio.Client.Themes.Dark;

    /// <summary>
    /// Backs the markup's x:Class; the class name and namespace must match it.
    /// </summary>
    public class Resources : ResourceDictionary
    {
        public Resources()
        {
            // Fills this dictionary from Resources.axaml; without it none of the theme's brushes
            // exist.
            InitializeComponent(this);
        }

        private void InitializeComponent(Resources d)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
