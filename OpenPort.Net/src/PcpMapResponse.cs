using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace OpenPort.Net.Internal;
#nullable enable
/// <summary>
/// Immutable result of a PCP MAP request; ExternalIP stays null when no address was given, while
/// ExternalPort is always set by the constructor.
/// </summary>
internal readonly struct PcpMapResponse
{
    internal readonly byte Result;
    internal readonly int Epoch;
    internal readonly IPAddress? ExternalIP;
    internal readonly uint? ExternalPort;
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public PcpMapResponse(byte result, int epoch, IPAddress? externalIp, uint externalPort) => (Result, Epoch, ExternalIP, ExternalPort) = (result, epoch, externalIp, externalPort);
}
