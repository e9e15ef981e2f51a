using System;
using System.Net;
using System.Net.Sockets;
using AppServer;
using KactusBridge;
using Xunit;

// Mono's configuration system is not safe to load from several threads at once, and every host
// and channel reads it: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The stand-in server on a free port of this machine, and bridges connected to it as a COM client connects them.</summary>
sealed class Server : IDisposable
{
    public readonly int Port;
    AppServerHost host;

    public Server()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Restart();
    }

    /// <summary>Closes the host, which drops every connection, and opens a new one on the same port.</summary>
    public void Restart()
    {
        Stop();
        host = new AppServerHost(Port);
        host.Open();
    }

    public void Stop()
    {
        if (host != null)
            host.Close();
    }

    public KactusComBridge Connect()
    {
        KactusComBridge bridge = new KactusComBridge();
        bridge.Set_Appserver("localhost", Port.ToString());
        return bridge;
    }

    public KactusComBridge Login()
    {
        KactusComBridge bridge = Connect();
        object data;
        string error;
        Assert.Equal(0, bridge.ProgramLogin(new object[] { "ADMIN", "admin1" }, out data, out error));
        return bridge;
    }

    /// <summary>Item index of a packet (column names first, then the rows).</summary>
    public static object[] Row(object packet, int index)
    {
        return (object[])((object[])packet)[index];
    }

    public void Dispose()
    {
        Stop();
    }
}
