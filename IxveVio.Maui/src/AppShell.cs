/*
 * Builds the shell in code: a TabBar with Servers, Settings and Credits, plus routes for the pages
 * opened from them. The phone flag chooses Mobile or Desktop pages for Settings, ServerDetails and
 * Voice. Servers always uses the Desktop page, and Credits and EditServer always use the Mobile
 * one.
 */
using Desktop = IxveVio.Maui.Views.Desktop;
using Mobile = IxveVio.Maui.Views.Mobile;

namespace IxveVio.Maui;

/// <summary>
/// The tabs (Servers, Settings, Credits) and the pages opened from them: the Desktop pages, or
/// the Mobile ones on a phone.
/// </summary>
public class AppShell : Shell
{
    public const string ServerDetailsRoute = "ServerDetails";
    public const string EditServerRoute = "EditServer";
    public const string VoiceRoute = "Voice";

    public AppShell(bool phone)
    {
        Items.Add(new TabBar
        {
            Items =
            {
                new ShellContent { Title = "Servers", Route = "Servers", ContentTemplate = new DataTemplate(() => new Desktop.Servers()) },
                new ShellContent
                {
                    Title = "Settings", Route = "Settings",
                    ContentTemplate = new DataTemplate(() => phone ? new Mobile.Settings() : new Desktop.Settings())
                },
                new ShellContent { Title = "Credits", Route = "Credits", ContentTemplate = new DataTemplate(() => new Mobile.Credits()) }
            }
        });
        Register(ServerDetailsRoute, phone ? typeof(Mobile.ServerDetails) : typeof(Desktop.ServerDetails));
        Register(EditServerRoute, typeof(Mobile.EditServer));
        Register(VoiceRoute, phone ? typeof(Mobile.Voice) : typeof(Desktop.Voice));
    }

    private static void Register(string route, Type page)
    {
        // Unregistering first lets a later AppShell, built with a different phone flag, map the
        // route to its own page type.
        Routing.UnRegisterRoute(route);
        Routing.RegisterRoute(route, page);
    }
}
