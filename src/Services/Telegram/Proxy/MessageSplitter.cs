using System.Buffers.Binary;

namespace Detour.Services.Telegram.Proxy;

/// <summary>
/// Cuts the relay-encrypted upstream at MTProto transport packet boundaries, so that each
/// WebSocket frame carries whole packets. It decrypts its own copy of the stream with a second
/// relay-encrypt cipher to read the lengths; an unfinished packet waits for the next chunk.
/// </summary>
internal sealed class MessageSplitter
{
    private readonly AesCtr _decrypt;
    private readonly uint _protoInt;
    private readonly List<byte> _plain = [];
    private readonly List<byte> _encrypted = [];

    public MessageSplitter(byte[] relayInit, uint protoInt)
    {
        _decrypt = MtProtoHandshake.Skip64(new AesCtr(relayInit.AsSpan(8, 32), relayInit.AsSpan(40, 16)));
        _protoInt = protoInt;
    }

    public IReadOnlyList<byte[]> Split(byte[] chunk)
    {
        var plain = chunk.ToArray();
        _decrypt.Transform(plain);
        _plain.AddRange(plain);
        _encrypted.AddRange(chunk);

        var parts = new List<byte[]>();
        int length;
        while ((length = NextPacketLength()) > 0 && length <= _plain.Count)
        {
            parts.Add(_encrypted.GetRange(0, length).ToArray());
            _plain.RemoveRange(0, length);
            _encrypted.RemoveRange(0, length);
        }

        return parts;
    }

    /// <summary>
    /// Header plus payload of the packet at the front, or 0 while its header is incomplete.
    /// Abridged: one byte n (n*4 bytes follow), or 0x7F and a 3-byte length. Intermediate: a
    /// 4-byte length. The top bit of either is the quick-ack flag.
    /// </summary>
    private int NextPacketLength()
    {
        if (_protoInt == MtProtoConstants.Abridged)
        {
            if (_plain.Count < 1)
            {
                return 0;
            }

            var first = _plain[0] & 0x7F;
            if (first < 0x7F)
            {
                return 1 + first * 4;
            }

            return _plain.Count < 4 ? 0 : 4 + (_plain[1] | _plain[2] << 8 | _plain[3] << 16) * 4;
        }

        if (_plain.Count < 4)
        {
            return 0;
        }

        var header = BinaryPrimitives.ReadUInt32LittleEndian([_plain[0], _plain[1], _plain[2], _plain[3]]);
        return 4 + (int)(header & 0x7FFFFFFF);
    }
}
