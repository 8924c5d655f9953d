using System.Security.Cryptography;

namespace Detour.Services.Telegram.Proxy;

/// <summary>
/// The four AES-256-CTR streams of one relayed connection. Each is stateful and used by one pump
/// only: client bytes go through ClientDecrypt then RelayEncrypt, Telegram's bytes through
/// RelayDecrypt then ClientEncrypt.
/// </summary>
internal sealed class CryptoContext(AesCtr clientDecrypt, AesCtr clientEncrypt, AesCtr relayEncrypt, AesCtr relayDecrypt)
    : IDisposable
{
    public AesCtr ClientDecrypt { get; } = clientDecrypt;
    public AesCtr ClientEncrypt { get; } = clientEncrypt;
    public AesCtr RelayEncrypt { get; } = relayEncrypt;
    public AesCtr RelayDecrypt { get; } = relayDecrypt;

    public void Dispose()
    {
        ClientDecrypt.Dispose();
        ClientEncrypt.Dispose();
        RelayEncrypt.Dispose();
        RelayDecrypt.Dispose();
    }
}

/// <summary>
/// AES-256 in CTR mode (128-bit big-endian counter starting at the IV), built on ECB because .NET
/// has no CTR mode. The keystream position carries over between calls.
/// </summary>
internal sealed class AesCtr : IDisposable
{
    private readonly Aes _aes = Aes.Create();
    private readonly byte[] _counter;
    private readonly byte[] _keystream = new byte[16];
    private int _used = 16;

    public AesCtr(ReadOnlySpan<byte> key, ReadOnlySpan<byte> iv)
    {
        _aes.Key = key.ToArray();
        _counter = iv.ToArray();
    }

    /// <summary>Encrypts or decrypts in place (the same operation in CTR).</summary>
    public void Transform(Span<byte> data)
    {
        for (var i = 0; i < data.Length; i++)
        {
            if (_used == 16)
            {
                _aes.EncryptEcb(_counter, _keystream, PaddingMode.None);
                for (var j = 15; j >= 0 && ++_counter[j] == 0; j--)
                {
                }

                _used = 0;
            }

            data[i] ^= _keystream[_used++];
        }
    }

    public void Dispose() => _aes.Dispose();
}
