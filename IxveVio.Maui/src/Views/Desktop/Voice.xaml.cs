/*
 * Builds the desktop voice page. The constructor gets the voice client from the app's service
 * container, registers two item templates as page resources, sets a VoiceViewModel as binding
 * context and only then loads the markup. The participant template draws one bordered row per
 * participant: a name, a volume slider, and mute and deafen icons, all driven by bindings and data
 * triggers. The channel template draws a row with a name, a lock icon and a join button whose
 * pressed and hover backgrounds follow the app theme. ThemeValue, FindResource and SetterTarget
 * let those theme-dependent colors be built in code for setters.
 */
using IxveVio.Maui.Services;
using IxveVio.Maui.ViewModels;
using IxveVio.Network.Clients;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using SimpleToolkit.Core;

namespace IxveVio.Maui.Views.Desktop;

public partial class Voice : ContentPage
{
    /// <summary>
    /// Non-null once the constructor returns, because construction throws when no client can be
    /// resolved; it is handed to the view model.
    /// </summary>
    private readonly IxveVioNetworkClient? VCClient;

    public Voice()
    {
        // Null if there is no current platform application, no registered VCService, or the
        // service has no client; each of these cases ends in the exception below.
        VCClient = IPlatformApplication.Current?.Services.GetService<VCService>()?.VCClient;
        if (VCClient == null)
            throw new NullReferenceException("VCClient is null!");

        // Both templates are added before InitializeComponent, so they already exist under these
        // keys when the markup is loaded; the channel template wraps a factory, so a fresh grid is
        // built for each item.
        Resources.Add("ParticipantsTemplate", LoadParticipantsTemplate());
        Resources.Add("ChannelsTemplate", new DataTemplate(LoadChannelTemplate));
        BindingContext = new VoiceViewModel(this, VCClient);

        InitializeComponent();
    }

    /// <summary>
    /// Returns a template whose factory builds a new control tree for each participant item; every
    /// binding path below is resolved against that item.
    /// </summary>
    public DataTemplate LoadParticipantsTemplate()
    {
        return new DataTemplate(() =>
        {
            // The trigger value is the string "True", so the stroke changes only while IsSpeaking
            // is true; otherwise the border keeps its default stroke.
            var borderColorTrigger = new DataTrigger(typeof(Border))
            {
                Binding = new Binding("IsSpeaking"),
                Value = true.ToString()
            };
            // The color is ARGB: alpha 0x3F, about 25 percent, over a bright green, which gives a
            // faint green outline while the participant is speaking.
            borderColorTrigger.Setters.Add(new Setter { Property = Border.StrokeProperty, Value = new SolidColorBrush(Color.FromArgb("#3f11FF11")) });
            var borderStyle = new Style(typeof(Border));
            borderStyle.Triggers.Add(borderColorTrigger);

            var border = new Border
            {
                HorizontalOptions = LayoutOptions.Fill,
                StrokeThickness = 2.5,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Style = borderStyle,
            };
            
            //Names
            var nameLabel = new Label
            {
                Margin = new Thickness(5),
                FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
            };
            nameLabel.SetValue(Grid.ColumnProperty, 0);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Participant.Name"));
            nameLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);

            var nameGrid = new Grid();
            // Column layout: 250 units for the name, the remaining width for the volume controls,
            // then 38 each for the mute and deafen icons.
            nameGrid.ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(250), 
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(38),
                new ColumnDefinition(38));
            nameGrid.Add(nameLabel);

            //Volume
            var volumeGrid = new Grid();
            volumeGrid.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto));
            volumeGrid.SetValue(Grid.ColumnProperty, 1);
            volumeGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);

            //Slider
            var volumeSlider = new Slider
            {
                Maximum = 2.0,
                Minimum = 0.0
            };
            // The 0 to 2 range lets a participant be boosted up to double volume; Slider.Value
            // binds two-way by default, so dragging writes back to Volume.
            volumeSlider.SetBinding(Slider.ValueProperty, new Binding("Volume"));
            volumeSlider.SetValue(Grid.ColumnProperty, 0);

            //Volume Max Text
            var volumeTextMax = new Label
            {
                Margin = new Thickness(5, 0, 5, 0),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            // P0 formats the factor as a whole percentage, for example 1.5 shows as 150 percent
            // and 0.254 as 25 percent.
            volumeTextMax.SetBinding(Label.TextProperty, new Binding("Volume", stringFormat: "{0:P0}"));
            volumeTextMax.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            volumeTextMax.SetValue(Grid.ColumnProperty, 1);

            volumeGrid.Add(volumeSlider);
            volumeGrid.Add(volumeTextMax);
            nameGrid.Add(volumeGrid);

            var muteIcon = new Icon
            {
                HorizontalOptions = LayoutOptions.End,
                Source = ImageSource.FromFile("microphone_off.png")
            };
            muteIcon.SetAppThemeColor(Icon.TintColorProperty, Colors.Black, Colors.White);

            muteIcon.SetValue(Grid.ColumnProperty, 2);
            muteIcon.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
            // A pair of triggers covers both states: the icon is shown while IsMuted is true and
            // hidden while it is false.
            var muteIconMutedTrigger = new DataTrigger(typeof(Icon))
            {
                Binding = new Binding("IsMuted"),
                Value = true.ToString()
            };
            muteIconMutedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            var muteIconUnmutedTrigger = new DataTrigger(typeof(Icon))
            {
                Binding = new Binding("IsMuted"),
                Value = false.ToString()
            };
            muteIconUnmutedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            var muteIconStyle = new Style(typeof(Icon));
            muteIconStyle.Triggers.Add(muteIconMutedTrigger);
            muteIconStyle.Triggers.Add(muteIconUnmutedTrigger);
            muteIcon.SetValue(StyleProperty, muteIconStyle);
            nameGrid.Add(muteIcon);
            
            var deafenIcon = new Icon
            {
                HorizontalOptions = LayoutOptions.End,
                Source = ImageSource.FromFile("headphones_off.png")
            };
            deafenIcon.SetAppThemeColor(Icon.TintColorProperty, Colors.Black, Colors.White);
            deafenIcon.SetValue(Grid.ColumnProperty, 3);
            deafenIcon.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
            // Same shown/hidden pair as the mute icon, keyed on IsDeafened instead.
            var deafenIconMutedTrigger = new DataTrigger(typeof(Icon))
            {
                Binding = new Binding("IsDeafened"),
                Value = true.ToString()
            };
            deafenIconMutedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            var deafenIconUnmutedTrigger = new DataTrigger(typeof(Icon))
            {
                Binding = new Binding("IsDeafened"),
                Value = false.ToString()
            };
            deafenIconUnmutedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            var deafenIconStyle = new Style(typeof(Icon));
            deafenIconStyle.Triggers.Add(deafenIconMutedTrigger);
            deafenIconStyle.Triggers.Add(deafenIconUnmutedTrigger);
            deafenIcon.SetValue(StyleProperty, deafenIconStyle);
            nameGrid.Add(deafenIcon);

            border.Content = nameGrid;

            return border;
        });
    }

    /// <summary>
    /// Builds one channel row; the DataTemplate calls it for each channel, so every row gets its
    /// own controls and its own name scope.
    /// </summary>
    private Grid LoadChannelTemplate()
    {
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        // A private name scope on the row lets the visual-state setters below resolve TargetName
        // "channelBorder" to this row's border.
        INameScope names = new NameScope();
        NameScope.SetNameScope(grid, names);

        var channelName = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            VerticalTextAlignment = TextAlignment.Center
        };
        channelName.SetBinding(Label.TextProperty, new Binding("Name"));
        Grid.SetColumn(channelName, 0);
        grid.Children.Add(channelName);

        var lockIcon = new Icon
        {
            HeightRequest = 45,
            WidthRequest = 45,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Source = ImageSource.FromFile("lock_outline.png"),
            Style = new Style(typeof(Icon))
            {
                Triggers =
                {
                    new DataTrigger(typeof(Icon))
                    {
                        // Only a false RequiresPassword hides the lock; any other value leaves it
                        // at its default visibility.
                        Binding = new Binding("RequiresPassword"),
                        Value = "False",
                        Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
                    }
                }
            }
        };
        lockIcon.SetAppThemeColor(Icon.TintColorProperty, Colors.Black, Colors.White);
        // Column 1 is the star column, and EndAndExpand pushes the lock to its right edge, next to
        // the join button.
        Grid.SetColumn(lockIcon, 1);
        grid.Children.Add(lockIcon);

        var joinButton = new ContentButton
        {
            HeightRequest = 45,
            WidthRequest = 45,
            HorizontalOptions = LayoutOptions.EndAndExpand
        };
        // Inside the template the channel item is the binding context, so the command is taken
        // from the BindingContext of the page element named voice, looked up when the row is
        // built.
        joinButton.SetBinding(ContentButton.CommandProperty, new Binding("BindingContext.JoinChannelCommand", source: FindByName("voice")));
        // The path "." passes the channel item itself as the command parameter.
        joinButton.SetBinding(ContentButton.CommandParameterProperty, new Binding("."));

        // These setters reach the border only by name, which works because the border is
        // registered in the row's name scope further down.
        var pressed = new Setter { TargetName = "channelBorder", Property = VisualElement.BackgroundProperty };
        // The resulting binding switches between the two resources whenever the app theme changes.
        pressed.Value = ThemeValue(pressed, "PrimaryButtonPressedDark", "PrimaryButtonPressedLight");
        var pointerOver = new Setter { TargetName = "channelBorder", Property = VisualElement.BackgroundProperty };
        pointerOver.Value = ThemeValue(pointerOver, "PrimaryButtonHoverDark", "PrimaryButtonHoverLight");

        // Normal has no setters, so leaving Pressed or PointerOver returns the border to the
        // background set directly on it.
        VisualStateManager.SetVisualStateGroups(joinButton, new VisualStateGroupList
        {
            new VisualStateGroup
            {
                States =
                {
                    new VisualState { Name = "Normal" },
                    new VisualState { Name = "Pressed", Setters = { pressed } },
                    new VisualState { Name = "PointerOver", Setters = { pointerOver } }
                }
            }
        });

        // The color is white at alpha 0x2F, about 18 percent, used as the resting background
        // behind the join icon.
        var channelBorder = new Border
        {
            StyleId = "channelBorder",
            Padding = new Thickness(2),
            Background = new SolidColorBrush(Color.FromArgb("#2FFFFFFF")),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(5.5) }
        };
        // Registration happens before the factory returns the row, so the states' TargetName
        // lookups can find this border.
        names.RegisterName("channelBorder", channelBorder);

        var joinIcon = new Icon
        {
            Source = ImageSource.FromFile("arrow_right_thick.png"),
            Style = new Style(typeof(Icon))
            {
                Triggers =
                {
                    new DataTrigger(typeof(Icon))
                    {
                        // While Joined is true the arrow image is swapped for the exit image, so
                        // the same button works as both join and leave.
                        Binding = new Binding("Joined"),
                        Value = "True",
                        Setters = { new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("exit_run.png") } }
                    }
                }
            }
        };
        joinIcon.SetAppThemeColor(Icon.TintColorProperty, Colors.Black, Colors.White);

        channelBorder.Content = joinIcon;
        joinButton.Content = channelBorder;
        Grid.SetColumn(joinButton, 2);
        grid.Children.Add(joinButton);

        return grid;
    }

    /// <summary>
    /// Builds an AppThemeBinding from two resource keys and asks it for a binding for the given
    /// setter's Value; the setter is wrapped so the markup extension can learn its target.
    /// </summary>
    private BindingBase ThemeValue(Setter setter, string lightKey, string darkKey)
    {
        IMarkupExtension<BindingBase> theme = new AppThemeBindingExtension
        {
            Light = FindResource(lightKey),
            Dark = FindResource(darkKey)
        };
        return theme.ProvideValue(new SetterTarget(setter));
    }

    /// <summary>
    /// Looks in the page's own resources first, then in the application's, and returns null when
    /// there is no current application.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        return Application.Current?.Resources[key];
    }

    /// <summary>
    /// Minimal service provider for ProvideValue: it reports the setter as the target object and
    /// the Setter.Value property as the target property.
    /// </summary>
    private sealed class SetterTarget : IServiceProvider, IProvideValueTarget
    {
        private readonly Setter setter;

        public SetterTarget(Setter setter)
        {
            this.setter = setter;
        }

        public object TargetObject => setter;

        public object TargetProperty => typeof(Setter).GetProperty(nameof(Setter.Value));

        /// <summary>
        /// Any service other than IProvideValueTarget is answered with null.
        /// </summary>
        public object GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
