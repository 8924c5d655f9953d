/*
 * Runs a local TCP listener for MTProto clients. It checks each client's 64-byte init against the
 * configured secret and relays the traffic to a Telegram data center, over a WebSocket through a
 * configured IP or over direct TCP to the DC's default address. StartAsync binds the port and
 * starts a background accept loop. Each client gets its own handler task, tracked so that
 * StopAsync can cancel the shared token and wait for all of them.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace Detour.Services.Telegram.Proxy;

internal sealed class TelegramProxyServer
{
    private readonly Action<string> _log;
    /// <summary>
    /// Used as a concurrent set of live handler tasks; the byte value carries nothing.
    /// </summary>
    private readonly ConcurrentDictionary<Task, byte> _clients = new();
    private TcpListener? _listener;
    private CancellationTokenSource? _cts;

    public TelegramProxyServer(Action<string> log) => _log = log;

    /// <summary>
    /// StartAsync on a running server does nothing, even when given a different config.
    /// </summary>
    public bool IsRunning => _listener is not null;

    public Task StartAsync(TelegramProxyRuntimeConfig config, CancellationToken cancellationToken = default)
    {
        if (_listener is not null)
        {
            return Task.CompletedTask;
        }

        // An unparsable host binds loopback. "*" doesn't parse as an address, so only the explicit
        // check maps it to all interfaces.
        var ep = IPAddress.TryParse(config.Host, out var ip)
            ? new IPEndPoint(ip, config.Port)
            : new IPEndPoint(IPAddress.Loopback, config.Port);
        if (config.Host is "0.0.0.0" or "*")
        {
            ep = new IPEndPoint(IPAddress.Any, config.Port);
        }

        var listener = new TcpListener(ep);
        // Throws before any field is set, for example when the port is in use, so the server stays
        // not running.
        listener.Start();
        _listener = listener;
        // Linked so that either the caller's token or StopAsync cancels the accept loop and every
        // client handler. Made once the port is bound, so a failed start leaves none behind.
        _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        _log($"[Detour] Telegram-прокси слушает {config.Host}:{config.Port}");
        // StartAsync returns once the port is bound, not when the loop ends.
        _ = AcceptLoopAsync(config, _cts.Token);
        return Task.CompletedTask;
    }

    public async Task StopAsync()
    {
        if (_listener is null) return;
        _cts?.Cancel();
        _listener.Stop();
        _listener = null;

        if (_clients.Count > 0)
        {
            try { await Task.WhenAll(_clients.Keys.ToArray()); }
            catch { /* client cleanup */ }
        }

        // Disposed only after the handlers finish, since they all hold its token.
        _cts?.Dispose();
        _cts = null;
        _log("[Detour] Telegram-прокси остановлен");
    }

    private async Task AcceptLoopAsync(TelegramProxyRuntimeConfig config, CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested && _listener is not null)
        {
            try
            {
                var client = await _listener.AcceptTcpClientAsync(cancellationToken);
                var task = HandleClientAsync(client, config, cancellationToken);
                _clients[task] = 0;
                // The continuation removes the task even if it finished before being added, so the
                // set holds only running handlers.
                _ = task.ContinueWith(t => _clients.TryRemove(t, out _), TaskScheduler.Default);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                // Other accept errors are logged and the loop keeps going until cancellation or
                // stop.
                _log($"[Detour] accept error: {ex.Message}");
            }
        }
    }

    private async Task HandleClientAsync(TcpClient client, TelegramProxyRuntimeConfig config, CancellationToken cancellationToken)
    {
        var label = client.Client.RemoteEndPoint?.ToString() ?? "?";
        try
        {
            client.NoDelay = true;
            using var ownedClient = client;
            var stream = client.GetStream();
            var init = await ReadExactAsync(stream, 64, cancellationToken);
            if (init is null)
            {
                return;
            }

            var handshake = MtProtoHandshake.TryParse(init, config.Secret);
            if (handshake is null)
            {
                _log($"[{label}] неверный handshake");
                return;
            }

            // Media connections negate the DC id on the wire; for example, DC 2 media is sent as
            // -2.
            var dcWire = (short)(handshake.IsMedia ? -handshake.DcId : handshake.DcId);
            var protoTag = MtProtoHandshake.GetProtoTag(handshake.ProtoInt);
            var relayInit = MtProtoHandshake.GenerateRelayInit(protoTag, dcWire);
            // The crypto context is built from relayInit, so the same relayInit must be the one
            // sent upstream.
            using var crypto = MtProtoHandshake.BuildCryptoContext(handshake.ClientDecPreKeyIv, config.Secret, relayInit);
            MessageSplitter? splitter = null;
            // If the splitter can't be built, it stays null and bridging goes ahead without it.
            try { splitter = new MessageSplitter(relayInit, handshake.ProtoInt); } catch { /* optional splitter */ }

            _log($"[{label}] DC{handshake.DcId}{(handshake.IsMedia ? " media" : "")} подключение");

            // A DC with no redirect IP goes straight to TCP fallback, regardless of
            // TcpFallbackEnabled.
            if (!config.DcRedirects.TryGetValue(handshake.DcId, out var targetIp))
            {
                if (!await TryTcpFallbackAsync(stream, relayInit, crypto, handshake.DcId, cancellationToken))
                {
                    _log($"[{label}] DC{handshake.DcId} не настроен");
                }

                return;
            }

            RawWebSocketClient? ws = null;
            // Candidate domains are tried in order on the same IP, stopping at the first
            // successful handshake; errors just move on to the next.
            foreach (var domain in MtProtoConstants.WsDomains(handshake.DcId, handshake.IsMedia))
            {
                try
                {
                    ws = await RawWebSocketClient.ConnectAsync(targetIp, domain, "/apiws", null, cancellationToken);
                    _log($"[{label}] DC{handshake.DcId} -> wss://{domain}/apiws via {targetIp}");
                    break;
                }
                catch (WsHandshakeException ex) when (ex.IsRedirect)
                {
                    _log($"[{label}] {domain}: HTTP {ex.StatusCode} redirect");
                }
                catch (Exception ex)
                {
                    _log($"[{label}] {domain}: {ex.Message}");
                }
            }

            if (ws is not null)
            {
                try
                {
                    await ws.SendAsync(relayInit, cancellationToken);
                    await ProxyBridge.BridgeWebSocketAsync(stream, ws, crypto, splitter, cancellationToken);
                }
                finally
                {
                    // The WebSocket is disposed whether the bridge ends normally or throws.
                    await ws.DisposeAsync();
                }

                return;
            }

            // Reached only when every domain failed; TCP is then tried only if enabled.
            if (config.TcpFallbackEnabled && await TryTcpFallbackAsync(stream, relayInit, crypto, handshake.DcId, cancellationToken))
            {
                _log($"[{label}] DC{handshake.DcId} TCP fallback завершён");
                return;
            }

            _log($"[{label}] DC{handshake.DcId} не удалось подключиться");
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _log($"[{label}] ошибка: {ex.Message}");
        }
    }

    private static async Task<bool> TryTcpFallbackAsync(
        NetworkStream clientStream,
        byte[] relayInit,
        CryptoContext crypto,
        int dcId,
        CancellationToken cancellationToken)
    {
        if (!MtProtoConstants.DefaultDcIps.TryGetValue(dcId, out var ip))
        {
            return false;
        }

        try
        {
            using var tcp = new TcpClient();
            // relayInit is written and flushed before bridging, so the DC receives it ahead of any
            // client bytes.
            await tcp.ConnectAsync(ip, 443, cancellationToken);
            var remoteStream = tcp.GetStream();
            await remoteStream.WriteAsync(relayInit, cancellationToken);
            await remoteStream.FlushAsync(cancellationToken);
            await ProxyBridge.BridgeTcpAsync(clientStream, remoteStream, crypto, cancellationToken);
            return true;
        }
        catch (SocketException)
        {
            // Only a DC that can't be reached is "not connected"; a relay that fails once connected
            // reaches the client handler, which logs its error.
            return false;
        }
    }

    private static async Task<byte[]?> ReadExactAsync(NetworkStream stream, int length, CancellationToken cancellationToken)
    {
        var buffer = new byte[length];
        var offset = 0;
        while (offset < length)
        {
            var read = await stream.ReadAsync(buffer.AsMemory(offset, length - offset), cancellationToken);
            if (read == 0)
            {
                // Null only when nothing was read. A stream that closes midway returns the buffer
                // with its unread tail left zero.
                return offset == 0 ? null : buffer;
            }

            offset += read;
        }

        return buffer;
    }
}
