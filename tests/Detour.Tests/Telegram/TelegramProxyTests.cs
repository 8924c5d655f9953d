using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Detour.Services.App;
using Detour.Services.Telegram;
using Detour.Tests.TestSupport;
using TelegramDc;

namespace Detour.Tests.Telegram;

/// <summary>
/// The proxy runs as the program joins it (settings, runner, host, server) with its DC list
/// pointing DC 2 at the data-centre stand-in on 127.0.0.1:443; the TCP fallback is off, so no
/// test dials a real DC address.
/// </summary>
public sealed class TelegramProxyTests : IClassFixture<TelegramProxyTests.DataCentre>, IDisposable
{
    /// <summary>
    /// Protocol tags written into the client's init; Packet frames the length with one or four
    /// bytes for Abridged and as a four-byte count otherwise.
    /// </summary>
    private const uint Abridged = 0xEFEFEFEF;
    private const uint PaddedIntermediate = 0xDDDDDDDD;

    private readonly TestDataFolder _data = new();
    private readonly AppSettingsService _settings = new();
    private readonly FileLogService _fileLog = new();
    private readonly TelegramProxyHostService _host;
    private readonly TelegramProxyRunnerService _runner;

    /// <summary>
    /// Taking the fixture ties every test to the one DataCentre instance xUnit creates before the
    /// first test and disposes after the last.
    /// </summary>
    public TelegramProxyTests(DataCentre dataCentre)
    {
        _host = new TelegramProxyHostService(_fileLog);
        _runner = new TelegramProxyRunnerService(_settings, _host);
    }

    /// <summary>
    /// The data folder is disposed last, after the host and the log.
    /// </summary>
    public void Dispose()
    {
        _host.Dispose();
        _fileLog.Dispose();
        _data.Dispose();
    }

    [Theory]
    [InlineData(Abridged)]
    [InlineData(PaddedIntermediate)]
    public async Task ClientPacketsComeBackThroughTheDataCentre(uint tag)
    {
        var port = Configure(FreePort());
        await _runner.StartAsync();
        // The test expects StartAsync to have stored a hex secret in the settings, which the
        // client then uses for its keys.
        var secret = Convert.FromHexString(_settings.Get().TelegramProxySecret!);

        using var tcp = new TcpClient();
        var (stream, encrypt, decrypt) = await ConnectAsync(tcp, port, secret, tag);
        var small = Packet(tag, 40);
        await stream.WriteAsync(encrypt.Apply(small));
        // The same packet is expected back, read through the client's receive cipher.
        Assert.Equal(small, decrypt.Apply(await ReadAsync(stream, small.Length)));

        // Once the bridge runs, a packet written in two parts reaches the proxy in two reads.
        var large = Packet(tag, 600);
        // The 100 ms pause lets the first 100 bytes arrive on their own before the remaining 500
        // follow.
        await stream.WriteAsync(encrypt.Apply(large[..100]));
        await Task.Delay(100);
        await stream.WriteAsync(encrypt.Apply(large[100..]));
        Assert.Equal(large, decrypt.Apply(await ReadAsync(stream, large.Length)));
        Assert.Contains(_host.GetRecentLogs(), line => line.Contains("wss://kws2.web.telegram.org/apiws via 127.0.0.1"));
    }

    [Fact]
    public async Task ClientWithWrongSecretIsDropped()
    {
        var port = Configure(FreePort());
        await _runner.StartAsync();

        using var tcp = new TcpClient();
        // A random 16-byte secret makes the proxy derive keys that do not match the client's.
        var (stream, encrypt, _) = await ConnectAsync(tcp, port, RandomNumberGenerator.GetBytes(16), PaddedIntermediate);
        await stream.WriteAsync(encrypt.Apply(Packet(PaddedIntermediate, 40)));

        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        // A read of 0 bytes means the proxy closed the connection; the 10-second token makes the
        // test fail instead of hanging if it never does.
        Assert.Equal(0, await stream.ReadAsync(new byte[16], timeout.Token));
    }

    [Fact]
    public async Task StartOnTakenPortFailsAndALaterStartWorks()
    {
        // Binding port 0 lets the system pick a port, and the listener keeps holding it while the
        // runner tries to start there.
        var taken = new TcpListener(IPAddress.Loopback, 0);
        taken.Start();
        Configure(((IPEndPoint)taken.LocalEndpoint).Port);

        // The failure must surface as a SocketException or a subclass, and the host must not be
        // left marked as running.
        await Assert.ThrowsAnyAsync<SocketException>(_runner.StartAsync);
        Assert.False(_host.IsRunning);

        Configure(FreePort());
        await _runner.StartAsync();
        Assert.True(_host.IsRunning);
        taken.Stop();
    }

    [Fact]
    public void FirstUseCreatesSecretAndPortThatTheLinkCarries()
    {
        var fresh = _settings.Get();
        var ensured = TelegramProxyLinkService.EnsureTelegramSettings(fresh);
        // EnsureTelegramSettings returns settings with a secret while the object passed in keeps a
        // null one.
        Assert.Null(fresh.TelegramProxySecret);
        // 32 lower-case hex characters, that is 16 bytes.
        Assert.Matches("^[0-9a-f]{32}$", ensured.TelegramProxySecret);

        new TelegramProxyBootstrapService(_settings, _host).EnsureInitialized();
        var links = new TelegramProxyLinkService(_settings);
        var secret = _settings.Get().TelegramProxySecret;

        Assert.Equal($"tg://proxy?server=127.0.0.1&port=1443&secret=dd{secret}", links.GetConnectLink());
        _settings.Update(s => s.TelegramProxyHost = "192.168.0.10");
        // The same link service picks up the new host on the next call.
        Assert.Equal($"tg://proxy?server=192.168.0.10&port=1443&secret=dd{secret}", links.GetConnectLink());
    }

    [Fact]
    public async Task AutoStartFollowsItsSettingAndNeverThrows()
    {
        var autoStart = new TelegramAutoStartService(_settings, _runner, _host);
        var taken = new TcpListener(IPAddress.Loopback, 0);
        taken.Start();
        Configure(((IPEndPoint)taken.LocalEndpoint).Port);

        // With auto-start off, nothing is attempted, so nothing is logged.
        await autoStart.TryAutoStartAsync();
        Assert.Empty(_host.GetRecentLogs());

        _settings.Update(s => s.AutoStartTelegramProxy = true);
        // With auto-start on and the port taken, the failure is logged instead of thrown and the
        // host stays stopped; once the port is freed, the same call starts it.
        await autoStart.TryAutoStartAsync();
        Assert.False(_host.IsRunning);
        Assert.NotEmpty(_host.GetRecentLogs());

        taken.Stop();
        await autoStart.TryAutoStartAsync();
        Assert.True(_host.IsRunning);
    }

    private int Configure(int port)
    {
        _settings.Update(s =>
        {
            s.TelegramProxyPort = port;
            s.TelegramDcIps = ["not a dc line", "2:127.0.0.1"];
            s.TelegramCfProxyFallback = false;
        });
        return port;
    }

    private static int FreePort()
    {
        // The system picks a free port and the listener is stopped at once, so the proxy can bind
        // that port afterwards.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// A Telegram client's side of obfuscated2: a random init whose tail (protocol tag, DC 2) is
    /// encrypted with SHA256(key + secret).
    /// </summary>
    private static async Task<(NetworkStream Stream, CtrCipher Encrypt, CtrCipher Decrypt)> ConnectAsync(
        TcpClient tcp, int port, byte[] secret, uint tag)
    {
        await tcp.ConnectAsync(IPAddress.Loopback, port);
        // Bytes 56 to 59 carry the protocol tag and 60 to 61 the DC number as a short, both in the
        // machine's byte order.
        var init = RandomNumberGenerator.GetBytes(64);
        BitConverter.GetBytes(tag).CopyTo(init, 56);
        BitConverter.GetBytes((short)2).CopyTo(init, 60);
        // Keys are derived from the plain init before its tail is overwritten, so this call must
        // come before the encryption below.
        var (encrypt, decrypt) = CtrCipher.FromInit(init, secret);
        // Only bytes from 56 on are replaced by their encrypted form; the first 56 stay plain so
        // the proxy can derive the same keys. Encrypting all 64 bytes also advances the cipher, so
        // later packets continue the same key stream.
        encrypt.Apply(init)[56..].CopyTo(init, 56);
        var stream = tcp.GetStream();
        await stream.WriteAsync(init);
        return (stream, encrypt, decrypt);
    }

    /// <summary>A transport packet with a random payload (a multiple of 4 bytes).</summary>
    private static byte[] Packet(uint tag, int payloadLength)
    {
        // Abridged, 40 bytes: 10 words, written as the single byte 10. Abridged, 600 bytes: 150
        // words, which is at least 0x7F, so 0x7F is followed by 150 as three bytes. Other tags, 40
        // bytes: the four-byte length 40.
        var words = payloadLength / 4;
        byte[] header = tag != Abridged ? BitConverter.GetBytes(payloadLength)
            : words < 0x7F ? [(byte)words]
            : [0x7F, (byte)words, (byte)(words >> 8), (byte)(words >> 16)];
        return [.. header, .. RandomNumberGenerator.GetBytes(payloadLength)];
    }

    private static async Task<byte[]> ReadAsync(NetworkStream stream, int length)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var buffer = new byte[length];
        // ReadExactlyAsync throws if the stream ends early, and the token cancels the read after
        // 10 seconds.
        await stream.ReadExactlyAsync(buffer, timeout.Token);
        return buffer;
    }

    /// <summary>The stand-in on 127.0.0.1:443, with a certificate for *.web.telegram.org that the tests trust.</summary>
    public sealed class DataCentre : IDisposable
    {
        /// <summary>
        /// The server listens on the loopback address with a certificate issued for
        /// *.web.telegram.org.
        /// </summary>
        private readonly TelegramDcStandIn _standIn = new(LoopbackCertificate.Create("*.web.telegram.org"), IPAddress.Loopback);

        public void Dispose() => _standIn.Dispose();
    }
}
