/*
 * Builds the MauiApp with the community toolkit and registers StorageService and VCService as
 * singletons, so all pages share one store and one voice client.
 */
using CommunityToolkit.Maui;
using IxveVio.Maui.Services;

namespace IxveVio.Maui;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>().UseMauiCommunityToolkit();
        builder.Services.AddSingleton<StorageService>();
        builder.Services.AddSingleton<VCService>();
        return builder.Build();
    }
}
