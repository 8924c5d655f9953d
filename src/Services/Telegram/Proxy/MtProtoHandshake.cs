using System.Buffers.Binary;
using System.Security.Cryptography;

namespace Detour.Services.Telegram.Proxy;

/// <summary>What a valid client init asks for. ClientDecPreKeyIv is init[8..56].</summary>
internal sealed record MtProtoHandshakeResult(int DcId, bool IsMedia, uint ProtoInt, byte[] ClientDecPreKeyIv);

/// <summary>
/// The obfuscated2 handshake: the 64-byte init a client sends (keys derived with the proxy secret)
/// and the one the proxy sends on to Telegram (keys taken from the init itself).
/// </summary>
internal static class MtProtoHandshake
{
    // First words a relay init must not start with, read little-endian: "HEAD", "POST", "GET ",
    // "OPTI", the intermediate tags and a TLS record header.
    private static readonly uint[] ReservedFirstWords =
        [0x44414548, 0x54534F50, 0x20544547, 0x4954504F, MtProtoConstants.Intermediate, MtProtoConstants.PaddedIntermediate, 0x02010316];

    /// <summary>Null when the init was not made with this secret.</summary>
    public static MtProtoHandshakeResult? TryParse(byte[] init, byte[] secret)
    {
        var preKeyIv = init[8..56];
        var plain = init.ToArray();
        using (var decrypt = ClientCipher(preKeyIv, secret))
        {
            decrypt.Transform(plain);
        }

        var protoInt = BinaryPrimitives.ReadUInt32LittleEndian(plain.AsSpan(56));
        if (protoInt is not (MtProtoConstants.Abridged or MtProtoConstants.Intermediate or MtProtoConstants.PaddedIntermediate))
        {
            return null;
        }

        var dc = BinaryPrimitives.ReadInt16LittleEndian(plain.AsSpan(60));
        return new MtProtoHandshakeResult(Math.Abs((int)dc), dc < 0, protoInt, preKeyIv);
    }

    public static byte[] GetProtoTag(uint protoInt)
    {
        var tag = new byte[4];
        BinaryPrimitives.WriteUInt32LittleEndian(tag, protoInt);
        return tag;
    }

    /// <summary>
    /// A random init whose bytes 56..64 carry the protocol tag and DC, encrypted with the init's
    /// own key and IV. Bytes 0..56 go out in plain.
    /// </summary>
    public static byte[] GenerateRelayInit(byte[] protoTag, short dcWire)
    {
        var init = new byte[64];
        do
        {
            RandomNumberGenerator.Fill(init);
        }
        while (init[0] == 0xEF
               || ReservedFirstWords.Contains(BinaryPrimitives.ReadUInt32LittleEndian(init))
               || BinaryPrimitives.ReadUInt32LittleEndian(init.AsSpan(4)) == 0);

        var encrypted = init.ToArray();
        protoTag.CopyTo(encrypted, 56);
        BinaryPrimitives.WriteInt16LittleEndian(encrypted.AsSpan(60), dcWire);
        using var cipher = new AesCtr(init.AsSpan(8, 32), init.AsSpan(40, 16));
        cipher.Transform(encrypted);
        encrypted.AsSpan(56, 8).CopyTo(init.AsSpan(56));
        return init;
    }

    /// <summary>
    /// The client and relay decrypt/encrypt streams, with the two that already covered an init
    /// moved past its 64 bytes.
    /// </summary>
    public static CryptoContext BuildCryptoContext(byte[] clientDecPreKeyIv, byte[] secret, byte[] relayInit)
    {
        var reversed = clientDecPreKeyIv.Reverse().ToArray();
        var relayKeyIv = relayInit[8..56];
        var relayReversed = relayKeyIv.Reverse().ToArray();
        return new CryptoContext(
            Skip64(ClientCipher(clientDecPreKeyIv, secret)),
            ClientCipher(reversed, secret),
            Skip64(new AesCtr(relayKeyIv.AsSpan(0, 32), relayKeyIv.AsSpan(32, 16))),
            new AesCtr(relayReversed.AsSpan(0, 32), relayReversed.AsSpan(32, 16)));
    }

    /// <summary>Key SHA256(keyIv[0..32] + secret), IV keyIv[32..48].</summary>
    private static AesCtr ClientCipher(byte[] keyIv, byte[] secret) =>
        new(SHA256.HashData(keyIv[..32].Concat(secret).ToArray()), keyIv.AsSpan(32, 16));

    public static AesCtr Skip64(AesCtr cipher)
    {
        cipher.Transform(new byte[64]);
        return cipher;
    }
}
