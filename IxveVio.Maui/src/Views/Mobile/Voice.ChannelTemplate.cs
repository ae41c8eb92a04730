using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Microsoft.Maui.Graphics;
using SimpleToolkit.Core;

namespace IxveVio.Maui.Views.Mobile {
    public partial class Voice : ContentPage {

        private sealed partial class ChannelTemplate {
            /// <summary>
            /// Builds one channel row: the name on the left, a lock icon when the channel needs a
            /// password, and a join button whose icon shows the joined state.
            /// </summary>
            internal object LoadDataTemplate() {
                var rootGrid = new Grid();
                // The template gets its own name scope so that the visual-state setters can find
                // "channelBorder" by TargetName, and so that "voice" is looked up here before the
                // page's scopes.
                var templateScope = new NameScope();
                NameScope.SetNameScope(rootGrid, templateScope);

                var channelBorder = new Border();
                ((INameScope)templateScope).RegisterName("channelBorder", channelBorder);
                // StyleId takes the registered name only when nothing has set one.
                if (channelBorder.StyleId == null)
                    channelBorder.StyleId = "channelBorder";

                // Auto, Star, Auto: the name and the join button take their own width, and the
                // lock icon's column takes the rest.
                rootGrid.ColumnDefinitions = new ColumnDefinitionCollection(new[] {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                });

                var nameLabel = new Label();
                nameLabel.SetValue(Grid.ColumnProperty, 0);
                nameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, nameLabel.GetType());
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLabel.VerticalTextAlignment = TextAlignment.Center;
                rootGrid.Children.Add(nameLabel);

                // EndAndExpand pushes the 45 by 45 icon to the right edge of the Star column, next
                // to the join button.
                var lockIcon = new Icon {
                    HeightRequest = 45,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Source = ImageSource.FromFile("lock_outline.png"),
                    WidthRequest = 45
                };
                lockIcon.SetValue(Grid.ColumnProperty, 1);
                lockIcon.SetAppThemeColor(Icon.TintColorProperty, Colors.Black, Colors.White);
                // The icon is hidden only while RequiresPassword matches "False"; any other value
                // leaves it shown.
                lockIcon.Style = new Style(typeof(Icon)) {
                    Triggers = {
                        new DataTrigger(typeof(Icon)) {
                            Binding = new Binding("RequiresPassword"),
                            Value = "False",
                            Setters = {
                                new Setter {
                                    Property = VisualElement.IsVisibleProperty,
                                    Value = new VisualElement.VisibilityConverter().ConvertFromInvariantString("Collapse")
                                }
                            }
                        }
                    }
                };
                rootGrid.Children.Add(lockIcon);

                var joinButton = new ContentButton {
                    HeightRequest = 45,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    WidthRequest = 45
                };
                joinButton.SetValue(Grid.ColumnProperty, 2);
                // The command lives on the page's binding context, not on the channel item. The
                // source is the element named "voice", taken from the first scope that has it.
                joinButton.SetBinding(ContentButton.CommandProperty, new Binding("BindingContext.JoinChannelCommand", source: FindReference("voice", templateScope)));
                // "." passes the channel item itself as the command parameter.
                joinButton.SetBinding(ContentButton.CommandParameterProperty, new Binding("."));

                // Both setters target the border by name, which works only because channelBorder
                // is registered in the template's scope above.
                var pressedSetter = new Setter { TargetName = "channelBorder", Property = VisualElement.BackgroundProperty };
                pressedSetter.Value = CreateThemeBinding(pressedSetter, VisualElement.BackgroundProperty,
                    GetResource("PrimaryButtonPressedDark"), GetResource("PrimaryButtonPressedLight"));

                var hoverSetter = new Setter { TargetName = "channelBorder", Property = VisualElement.BackgroundProperty };
                hoverSetter.Value = CreateThemeBinding(hoverSetter, VisualElement.BackgroundProperty,
                    GetResource("PrimaryButtonHoverDark"), GetResource("PrimaryButtonHoverLight"));

                var stateGroup = new VisualStateGroup();
                // Normal has no setters, so leaving Pressed or PointerOver returns the border to
                // its own background set below.
                stateGroup.States.Add(new VisualState { Name = "Normal" });
                stateGroup.States.Add(new VisualState { Name = "Pressed", Setters = { pressedSetter } });
                stateGroup.States.Add(new VisualState { Name = "PointerOver", Setters = { hoverSetter } });
                // The states are attached to the button, which receives the pointer, but they
                // recolour the border inside it.
                joinButton.SetValue(VisualStateManager.VisualStateGroupsProperty, new VisualStateGroupList { stateGroup });

                channelBorder.Padding = new Thickness(2);
                channelBorder.Background = new SolidColorBrush(Color.FromArgb("#2FFFFFFF"));
                channelBorder.StrokeThickness = 0;
                channelBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(5.5) };

                var joinIcon = new Icon { Source = ImageSource.FromFile("arrow_right_thick.png") };
                joinIcon.SetAppThemeColor(Icon.TintColorProperty, Colors.Black, Colors.White);
                // When Joined matches "True", the arrow becomes the exit icon; otherwise the arrow
                // set above stays.
                joinIcon.Style = new Style(typeof(Icon)) {
                    Triggers = {
                        new DataTrigger(typeof(Icon)) {
                            Binding = new Binding("Joined"),
                            Value = "True",
                            Setters = {
                                new Setter {
                                    Property = Image.SourceProperty,
                                    Value = ImageSource.FromFile("exit_run.png")
                                }
                            }
                        }
                    }
                };

                channelBorder.Content = joinIcon;
                joinButton.SetValue(Border.ContentProperty, channelBorder);
                rootGrid.Children.Add(joinButton);
                return rootGrid;
            }

            /// <summary>
            /// Searches the template scope first, then the enclosing scopes in this fixed order,
            /// skipping null ones. The first element found wins; null means no scope has the name.
            /// </summary>
            private object FindReference(string name, INameScope templateScope) {
                var scopes = new INameScope[] {
                    templateScope, _scope260, _scope254, _scope251, _scope219, _scope92, _scope17, _scope16, _scope9, _scope0
                };
                foreach (var scope in scopes) {
                    var element = scope?.FindByName(name);
                    if (element != null)
                        return element;
                }
                return null;
            }

            private static object GetResource(string key) {
                // Null when no application is running or the key is not in its resources.
                return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) ? value : null;
            }

            private static BindingBase CreateThemeBinding(object target, BindableProperty property, object light, object dark) {
                var serviceProvider = new XamlServiceProvider();
                // AppThemeBindingExtension reads its target setter and property from this
                // provider, as the XAML loader would supply them.
                serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new[] { target }, property, (INameScope[])null, false));
                return ((IMarkupExtension<BindingBase>)new AppThemeBindingExtension { Light = light, Dark = dark }).ProvideValue(serviceProvider);
            }
        }
    }
}
