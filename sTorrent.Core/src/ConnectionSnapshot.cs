namespace sTorrent.Core;

/// <summary>Point-in-time connection counts.</summary>
public sealed record ConnectionSnapshot(
    int Open, int Utp, int Tcp, int HalfOpen, int WaitingPeers);
