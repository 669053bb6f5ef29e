using MonoTorrent;

namespace sTorrent.Core;

/// <summary>
/// The engine's port forwarder (UPnP / NAT-PMP on the router), created when port forwarding is
/// on. The router is a device this build does not reach: with the MonoTorrent stand-in the
/// engine asks nothing of it, so it maps no port.
/// </summary>
public sealed class NamedPortForwarder : IPortForwarder
{
}
