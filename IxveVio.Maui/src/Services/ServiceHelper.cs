namespace IxveVio.Maui.Services;

/// <summary>
/// The app's services, for the view models the pages' XAML creates.
/// </summary>
public static class ServiceHelper
{
    public static T Get<T>() where T : notnull => IPlatformApplication.Current!.Services.GetRequiredService<T>();
}
