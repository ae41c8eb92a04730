/*
 * Holds a reply's result code, epoch, external address and external port as one immutable value.
 */
using System.Net;

namespace OpenPort.Net.Internal;

internal readonly struct PcpMapResponse
{
    internal readonly byte Result;
    internal readonly int Epoch;
    internal readonly IPAddress? ExternalIP;
    internal readonly uint? ExternalPort;

    /// <summary>
    /// The port parameter is a non-nullable uint, so ExternalPort is null only in a default
    /// instance.
    /// </summary>
    public PcpMapResponse(byte result, int epoch, IPAddress? externalIp, uint externalPort) => (Result, Epoch, ExternalIP, ExternalPort) = (result, epoch, externalIp, externalPort);
}
