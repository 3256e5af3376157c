using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace BelteRia.Tests;

public class EchoWorldRelayTests
{
    // 127.0.0.2 stands for the remote world server, so the relay can take the same port on 127.0.0.1.
    private static TcpListener StartWorldServer()
    {
        var server = new TcpListener(IPAddress.Parse("127.0.0.2"), 0);
        server.Start();
        return server;
    }

    private static int PortOf(TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

    [Fact]
    public async Task RelayCarriesBothWays()
    {
        var world = StartWorldServer();
        try
        {
            using var relay = new EchoWorldRelay("127.0.0.2", PortOf(world));
            using var client = new TcpClient();
            await client.ConnectAsync(IPAddress.Loopback, PortOf(world));
            await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes("ping"));

            // The connection the world accepts is the relay's outbound one, opened when the relay
            // accepted the client.
            using var accepted = await world.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10));
            var buffer = new byte[4];
            await accepted.GetStream().ReadExactlyAsync(buffer).AsTask().WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("ping", Encoding.ASCII.GetString(buffer));
            await accepted.GetStream().WriteAsync(Encoding.ASCII.GetBytes("pong"));

            await client.GetStream().ReadExactlyAsync(buffer).AsTask().WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("pong", Encoding.ASCII.GetString(buffer));
        }
        finally
        {
            world.Stop();
        }
    }

    [Fact]
    public async Task PortTakenThrowsAndDisposeStopsListening()
    {
        // Starting and stopping a listener yields a port that was just free, for the relay to
        // bind.
        var world = StartWorldServer();
        var port = PortOf(world);
        world.Stop();
        var relay = new EchoWorldRelay("127.0.0.2", port);

        var taken = Assert.Throws<SocketException>(() => new EchoWorldRelay("127.0.0.2", port));
        Assert.Equal(SocketError.AddressAlreadyInUse, taken.SocketErrorCode);

        relay.Dispose();
        using var client = new TcpClient();
        // After Dispose the loopback listener is stopped, so the connect is refused outright
        // rather than relayed.
        var refused = await Assert.ThrowsAsync<SocketException>(() => client.ConnectAsync(IPAddress.Loopback, port));
        Assert.Equal(SocketError.ConnectionRefused, refused.SocketErrorCode);
    }
}
