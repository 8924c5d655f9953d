// Stand-in support: AES-256-CTR as the obfuscated2 transport uses it, for the DC stand-in and
// for test clients. Not part of Detour.
using System.Security.Cryptography;

namespace TelegramDc;

public sealed class CtrCipher : IDisposable
{
    private readonly Aes _aes = Aes.Create();
    private readonly byte[] _counter;
    private readonly byte[] _block = new byte[16];
    private int _offset = 16;

    public CtrCipher(ReadOnlySpan<byte> key, ReadOnlySpan<byte> iv)
    {
        _aes.Key = key.ToArray();
        _counter = iv.ToArray();
    }

    /// <summary>
    /// The obfuscated2 pair for a 64-byte init: the sender's cipher takes key init[8..40] and IV
    /// init[40..56], the receiver's the same 48 bytes reversed. With a proxy secret each key is
    /// SHA256(key + secret).
    /// </summary>
    public static (CtrCipher Forward, CtrCipher Backward) FromInit(byte[] init, byte[]? secret = null)
    {
        var keyIv = init[8..56];
        var reversed = keyIv.Reverse().ToArray();
        return (Create(keyIv, secret), Create(reversed, secret));
    }

    public byte[] Apply(byte[] data)
    {
        var result = data.ToArray();
        for (var i = 0; i < result.Length; i++)
        {
            if (_offset == 16)
            {
                _aes.EncryptEcb(_counter, _block, PaddingMode.None);
                for (var j = 15; j >= 0 && ++_counter[j] == 0; j--)
                {
                }

                _offset = 0;
            }

            result[i] ^= _block[_offset++];
        }

        return result;
    }

    public void Dispose() => _aes.Dispose();

    private static CtrCipher Create(byte[] keyIv, byte[]? secret)
    {
        var key = secret is null ? keyIv[..32] : SHA256.HashData(keyIv[..32].Concat(secret).ToArray());
        return new CtrCipher(key, keyIv.AsSpan(32, 16));
    }
}
