using System.Net.Sockets;

namespace Detour.Services.Telegram.Proxy;

/// <summary>
/// Pumps one client connection both ways until either side ends: client bytes are decrypted with
/// the client key and re-encrypted for Telegram, and the reverse downstream.
/// </summary>
internal static class ProxyBridge
{
    public static Task BridgeWebSocketAsync(
        NetworkStream client,
        RawWebSocketClient ws,
        CryptoContext crypto,
        MessageSplitter? splitter,
        CancellationToken cancellationToken) =>
        RunBothAsync(
            async ct =>
            {
                var buffer = new byte[64 * 1024];
                int read;
                while ((read = await client.ReadAsync(buffer, ct)) > 0)
                {
                    var chunk = buffer[..read];
                    crypto.ClientDecrypt.Transform(chunk);
                    crypto.RelayEncrypt.Transform(chunk);
                    // Without a splitter each read goes out as one frame.
                    foreach (var part in splitter?.Split(chunk) ?? [chunk])
                    {
                        await ws.SendAsync(part, ct);
                    }
                }
            },
            async ct =>
            {
                while (await ws.ReceiveAsync(ct) is { } frame)
                {
                    crypto.RelayDecrypt.Transform(frame);
                    crypto.ClientEncrypt.Transform(frame);
                    await client.WriteAsync(frame, ct);
                }
            },
            cancellationToken);

    public static Task BridgeTcpAsync(
        NetworkStream client,
        NetworkStream remote,
        CryptoContext crypto,
        CancellationToken cancellationToken) =>
        RunBothAsync(
            ct => PumpAsync(client, remote, crypto.ClientDecrypt, crypto.RelayEncrypt, ct),
            ct => PumpAsync(remote, client, crypto.RelayDecrypt, crypto.ClientEncrypt, ct),
            cancellationToken);

    private static async Task PumpAsync(NetworkStream from, NetworkStream to, AesCtr decrypt, AesCtr encrypt, CancellationToken cancellationToken)
    {
        var buffer = new byte[64 * 1024];
        int read;
        while ((read = await from.ReadAsync(buffer, cancellationToken)) > 0)
        {
            decrypt.Transform(buffer.AsSpan(0, read));
            encrypt.Transform(buffer.AsSpan(0, read));
            await to.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
        }
    }

    /// <summary>
    /// When either pump ends the other is cancelled, and both are awaited before the caller
    /// disposes the streams. A pump's own error reaches the caller, which logs it.
    /// </summary>
    private static async Task RunBothAsync(Func<CancellationToken, Task> up, Func<CancellationToken, Task> down, CancellationToken cancellationToken)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        Task[] pumps = [up(cts.Token), down(cts.Token)];
        await Task.WhenAny(pumps);
        cts.Cancel();
        try
        {
            await Task.WhenAll(pumps);
        }
        catch (OperationCanceledException)
        {
        }
    }
}
