// Stand-in for Telegram's data-centre WebSocket front-ends (wss://kwsN.web.telegram.org/apiws).
// A TLS WebSocket server on a local address that takes the 64-byte obfuscated2 relay init,
// decrypts what follows and sends it back through the downstream cipher, so a client sees its
// own MTProto packets return. Not part of Detour; the tests point the proxy's DC list at it.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace TelegramDc;

public sealed class TelegramDcStandIn : IDisposable
{
    private static readonly uint[] ProtoTags = [0xEFEFEFEF, 0xEEEEEEEE, 0xDDDDDDDD];

    private readonly X509Certificate2 _certificate;
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _cts = new();

    public TelegramDcStandIn(X509Certificate2 certificate, IPAddress address, int port = 443)
    {
        _certificate = certificate;
        _listener = new TcpListener(address, port);
        _listener.Start();
        _ = AcceptLoopAsync();
    }

    public void Dispose()
    {
        _cts.Cancel();
        _listener.Stop();
    }

    private async Task AcceptLoopAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync(_cts.Token);
            }
            catch
            {
                return;
            }

            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var owned = client;
        try
        {
            var tls = new SslStream(client.GetStream());
            await tls.AuthenticateAsServerAsync(_certificate);
            using var socket = await AcceptUpgradeAsync(tls);
            if (socket is null)
            {
                return;
            }

            var init = await ReceiveAsync(socket);
            if (init is not { Length: 64 })
            {
                return;
            }

            var (decrypt, encrypt) = CtrCipher.FromInit(init);
            using (decrypt)
            using (encrypt)
            {
                var tag = BitConverter.ToUInt32(decrypt.Apply(init), 56);
                if (!ProtoTags.Contains(tag))
                {
                    return;
                }

                // Each frame must carry whole transport packets; a cut packet ends the connection.
                while (await ReceiveAsync(socket) is { } message)
                {
                    var plain = decrypt.Apply(message);
                    if (!HoldsWholePackets(plain, tag))
                    {
                        return;
                    }

                    await socket.SendAsync(encrypt.Apply(plain), WebSocketMessageType.Binary, true, _cts.Token);
                }
            }
        }
        catch
        {
            // The client went away.
        }
    }

    /// <summary>
    /// Abridged packets start with a length in 4-byte words (0x7F: three more length bytes), the
    /// intermediate ones with a 4-byte byte count; the top bit is the quick-ack flag.
    /// </summary>
    private static bool HoldsWholePackets(byte[] plain, uint tag)
    {
        var offset = 0L;
        while (offset < plain.Length)
        {
            var at = (int)offset;
            if (tag == 0xEFEFEFEF && (plain[at] & 0x7F) < 0x7F)
            {
                offset += 1 + (plain[at] & 0x7F) * 4;
            }
            else if (at + 4 > plain.Length)
            {
                return false;
            }
            else
            {
                offset += tag == 0xEFEFEFEF
                    ? 4 + (plain[at + 1] | plain[at + 2] << 8 | plain[at + 3] << 16) * 4L
                    : 4 + (BitConverter.ToUInt32(plain, at) & 0x7FFFFFFF);
            }
        }

        return offset == plain.Length;
    }

    /// <summary>Answers GET /apiws with 101 and anything else with 404.</summary>
    private async Task<WebSocket?> AcceptUpgradeAsync(SslStream tls)
    {
        var head = new List<byte>();
        var one = new byte[1];
        while (!Encoding.ASCII.GetString(head.ToArray()).EndsWith("\r\n\r\n"))
        {
            if (await tls.ReadAsync(one, _cts.Token) == 0)
            {
                return null;
            }

            head.Add(one[0]);
        }

        var lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
        var key = lines.FirstOrDefault(l => l.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))?[18..].Trim();
        if (!lines[0].StartsWith("GET /apiws ") || key is null)
        {
            await tls.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n"), _cts.Token);
            return null;
        }

        var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
        await tls.WriteAsync(Encoding.ASCII.GetBytes(
            "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
            $"Sec-WebSocket-Accept: {accept}\r\nSec-WebSocket-Protocol: binary\r\n\r\n"), _cts.Token);
        return WebSocket.CreateFromStream(tls, true, "binary", TimeSpan.FromSeconds(30));
    }

    private async Task<byte[]?> ReceiveAsync(WebSocket socket)
    {
        var buffer = new byte[64 * 1024];
        using var message = new MemoryStream();
        while (true)
        {
            var result = await socket.ReceiveAsync(buffer, _cts.Token);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                return null;
            }

            message.Write(buffer, 0, result.Count);
            if (result.EndOfMessage)
            {
                return message.ToArray();
            }
        }
    }
}
