namespace IxveVio.Maui.Services;

/// <summary>
/// The platform's voice service: started by the host on StartServiceMSG, it runs VCService.
/// </summary>
public sealed class ServiceManager
{
    public void StartService()
        => ServiceHelper.Get<VCService>().Start();
}
