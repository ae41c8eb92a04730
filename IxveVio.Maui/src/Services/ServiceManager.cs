namespace IxveVio.Maui.Services;

/// <summary>
/// The platform's voice service: started by the host on StartServiceMSG and stopped on
/// StopServiceMSG, it runs VCService.
/// </summary>
public sealed class ServiceManager
{
    public void StartService()
        => ServiceHelper.Get<VCService>().Start();

    public void StopService()
        => ServiceHelper.Get<VCService>().Stop();
}
