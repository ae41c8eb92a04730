using CommunityToolkit.Maui;
using IxveVio.Maui.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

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
