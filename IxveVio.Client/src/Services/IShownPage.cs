namespace IxveVio.Client.Services;

/// <summary>
/// A page that wants to know when it is shown again (opened, or returned to).
/// </summary>
public interface IShownPage
{
    void OnShown();
}
