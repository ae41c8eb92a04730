// Stand-in for CommunityToolkit.Maui's app-builder hook (not served here); it also keeps the
// assembly referenced, so that XAML finds the toolkit's xmlns.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
