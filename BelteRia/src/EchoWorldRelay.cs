using System.Net;
using System.Net.Sockets;

namespace BelteRia;

/// <summary>
/// Listens on 127.0.0.1 at the given port and carries each connection to the same port on a remote
/// world server, so that a client which only reaches loopback can play on that server.
/// </summary>
public sealed class EchoWorldRelay : IDisposable
{
    private readonly string _host;
    private readonly int _port;
    private readonly TcpListener _listener;
    private readonly List<TcpClient> _connections = new();
    private bool _disposed;

    public EchoWorldRelay(string host, int port)
    {
        _host = host;
        _port = port;
        // Bound here, not in the background, so a port already taken throws to the caller.
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptLoopAsync();
    }

    private async Task AcceptLoopAsync()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                // The listener was stopped by Dispose.
                return;
            }
            _ = RelayAsync(client);
        }
    }

    private async Task RelayAsync(TcpClient client)
    {
        using var server = new TcpClient();
        try
        {
            if (!Track(client) || !Track(server))
                return;
            await server.ConnectAsync(_host, _port);
            var local = client.GetStream();
            var remote = server.GetStream();
            // Whichever side closes first ends the relay of both.
            await Task.WhenAny(local.CopyToAsync(remote), remote.CopyToAsync(local));
        }
        catch (Exception)
        {
            // A failed connect or a reset connection only ends this relay.
        }
        finally
        {
            lock (_connections)
            {
                _connections.Remove(client);
                _connections.Remove(server);
            }
            client.Dispose();
        }
    }

    private bool Track(TcpClient connection)
    {
        lock (_connections)
        {
            if (_disposed)
                return false;
            _connections.Add(connection);
            return true;
        }
    }

    public void Dispose()
    {
        _listener.Stop();
        lock (_connections)
        {
            _disposed = true;
            foreach (var connection in _connections)
                connection.Dispose();
            _connections.Clear();
        }
    }
}
