/*
 * Picks a random incoming port by sampling the range and probing each candidate; a port counts as
 * free only if both a TCP listener and a UDP socket can bind it.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace sTorrent.Core;

/// <summary>Порт для входящих подключений: случайный в диапазоне 20000–60000.</summary>
public static class PortPicker
{
    public static int RandomFreePort(int min = 20000, int max = 60000)
    {
        for (int attempt = 0; attempt < 200; attempt++)
        {
            // Upper bound is exclusive, so max itself is never picked; after 200 misses the method
            // throws.
            var port = Random.Shared.Next(min, max);
            if (IsFree(port)) return port;
        }
        throw new InvalidOperationException(Translation.Format("Не удалось найти свободный порт в диапазоне {0}–{1}.", min, max));
    }

    /// <summary>Свободен ли порт: проверяется и TCP (входящие соединения), и UDP (DHT/LSD/uTP).</summary>
    public static bool IsFree(int port)
    {
        try
        {
            var tcp = new TcpListener(IPAddress.Any, port);
            tcp.Start();
            // The finally stops the TCP listener even when the UDP bind throws.
            try { using var udp = new UdpClient(new IPEndPoint(IPAddress.Any, port)); }
            finally { tcp.Stop(); }
            return true;
        }
        catch (SocketException) { return false; }
    }
}
