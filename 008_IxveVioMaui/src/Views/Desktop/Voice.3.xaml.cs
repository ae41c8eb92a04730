using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using SimpleToolkit.Core;

namespace IxveVio.Maui.Views.Desktop
{
    public partial class Voice : ContentPage
    {
        public Voice()
        {
            InitializeComponent();
        }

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
            // Each template instance gets its own name scope, so "channelBorder" in the state
            // setters resolves to this row's border and not to another row's.
            INameScope names = new NameScope();
            NameScope.SetNameScope(grid, names);

            var channelName = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center
            };
            // Binds to the channel item that becomes this grid's binding context.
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
                            // The lock stays visible unless RequiresPassword is false, so a
                            // channel needing a password shows the icon.
                            Binding = new Binding("RequiresPassword"),
                            Value = "False",
                            Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
                        }
                    }
                }
            };
            lockIcon.SetAppThemeColor(Icon.TintColorProperty, Colors.Black, Colors.White);
            Grid.SetColumn(lockIcon, 1);
            grid.Children.Add(lockIcon);

            var joinButton = new ContentButton
            {
                HeightRequest = 45,
                WidthRequest = 45,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // The command comes from the element named "voice", not from the channel item, because
            // the item is this row's binding context.
            joinButton.SetBinding(ContentButton.CommandProperty, new Binding("BindingContext.JoinChannelCommand", source: FindByName("voice")));
            // "." passes the channel item itself as the command parameter, so the command knows
            // which channel was clicked.
            joinButton.SetBinding(ContentButton.CommandParameterProperty, new Binding("."));

            // TargetName points at the border inside the button, so the hover and pressed colours
            // tint the border rather than the button.
            var pressed = new Setter { TargetName = "channelBorder", Property = VisualElement.BackgroundProperty };
            pressed.Value = ThemeValue(pressed, "PrimaryButtonPressedDark", "PrimaryButtonPressedLight");
            var pointerOver = new Setter { TargetName = "channelBorder", Property = VisualElement.BackgroundProperty };
            pointerOver.Value = ThemeValue(pointerOver, "PrimaryButtonHoverDark", "PrimaryButtonHoverLight");

            VisualStateManager.SetVisualStateGroups(joinButton, new VisualStateGroupList
            {
                new VisualStateGroup
                {
                    // "Normal" has no setters, so leaving hover or press returns the border to its
                    // own background.
                    States =
                    {
                        new VisualState { Name = "Normal" },
                        new VisualState { Name = "Pressed", Setters = { pressed } },
                        new VisualState { Name = "PointerOver", Setters = { pointerOver } }
                    }
                }
            });

            var channelBorder = new Border
            {
                StyleId = "channelBorder",
                Padding = new Thickness(2),
                Background = new SolidColorBrush(Color.FromArgb("#2FFFFFFF")),
                StrokeThickness = 0,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(5.5) }
            };
            // The name must be registered in the grid's scope before the visual states apply, or
            // the TargetName setters find nothing.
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
                            // Once Joined is true the arrow becomes the exit icon; otherwise the
                            // default arrow source stays.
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

        private BindingBase ThemeValue(Setter setter, string lightKey, string darkKey)
        {
            IMarkupExtension<BindingBase> theme = new AppThemeBindingExtension
            {
                Light = FindResource(lightKey),
                Dark = FindResource(darkKey)
            };
            // AppThemeBindingExtension needs an IProvideValueTarget; the setter target tells it
            // the result goes into Setter.Value.
            return theme.ProvideValue(new SetterTarget(setter));
        }

        private object FindResource(string key)
        {
            // Page resources are checked first, then application resources. With no current
            // application the result is null; a key missing from the application dictionary makes
            // the indexer throw.
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current?.Resources[key];
        }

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
            /// Only IProvideValueTarget is offered; every other service request gets null.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
        }
    }
}
