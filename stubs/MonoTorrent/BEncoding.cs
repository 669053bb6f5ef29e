// Stand-in for MonoTorrent, written from sTorrent's calls only: bencoding (BEP 3) decode and encode.
using System.Text;

namespace MonoTorrent.BEncoding;

public sealed class BEncodingException(string message) : Exception(message);

public abstract class BEncodedValue
{
    public byte[] Encode()
    {
        using var stream = new MemoryStream();
        Write(stream);
        return stream.ToArray();
    }

    internal abstract void Write(Stream stream);

    /// <summary>Every caller passes false: <paramref name="strictDecoding"/> is not read, and trailing bytes are ignored.</summary>
    public static BEncodedValue Decode(ReadOnlySpan<byte> data, bool strictDecoding)
    {
        var position = 0;
        return Read(data, ref position);
    }

    public static T Decode<T>(ReadOnlySpan<byte> data) where T : BEncodedValue =>
        Decode(data, false) as T ?? throw new BEncodingException($"The bencoded value is not a {typeof(T).Name}.");

    internal static BEncodedValue Read(ReadOnlySpan<byte> data, ref int position)
    {
        switch (Peek(data, position))
        {
            case (byte)'i':
                position++;
                return new BEncodedNumber(ReadInteger(data, ref position, (byte)'e'));
            case (byte)'l':
                position++;
                var list = new BEncodedList();
                while (Peek(data, position) != 'e')
                    list.Add(Read(data, ref position));
                position++;
                return list;
            case (byte)'d':
                return ReadDictionary(data, ref position, null);
            case >= (byte)'0' and <= (byte)'9':
                return ReadString(data, ref position);
            default:
                throw new BEncodingException($"Invalid bencoding at offset {position}.");
        }
    }

    /// <summary>Reads a dictionary; <paramref name="seen"/> gets each key with the raw range of its value.</summary>
    internal static BEncodedDictionary ReadDictionary(ReadOnlySpan<byte> data, ref int position, Action<BEncodedString, int, int>? seen)
    {
        if (Peek(data, position) != 'd')
            throw new BEncodingException($"Expected a dictionary at offset {position}.");
        position++;
        var dictionary = new BEncodedDictionary();
        while (Peek(data, position) != 'e')
        {
            var key = ReadString(data, ref position);
            var start = position;
            dictionary[key] = Read(data, ref position);
            seen?.Invoke(key, start, position);
        }
        position++;
        return dictionary;
    }

    internal static BEncodedString ReadString(ReadOnlySpan<byte> data, ref int position)
    {
        var length = ReadInteger(data, ref position, (byte)':');
        if (length < 0 || length > data.Length - position)
            throw new BEncodingException($"Invalid string length at offset {position}.");
        var bytes = data.Slice(position, (int)length).ToArray();
        position += (int)length;
        return new BEncodedString(bytes);
    }

    private static long ReadInteger(ReadOnlySpan<byte> data, ref int position, byte terminator)
    {
        var negative = Peek(data, position) == '-';
        if (negative) position++;
        long value = 0;
        var digits = 0;
        for (byte c; (c = Peek(data, position)) != terminator; position++, digits++)
        {
            if (c is < (byte)'0' or > (byte)'9' || value > (long.MaxValue - (c - '0')) / 10)
                throw new BEncodingException($"Invalid number at offset {position}.");
            value = value * 10 + (c - '0');
        }
        if (digits == 0)
            throw new BEncodingException($"Empty number at offset {position}.");
        position++;
        return negative ? -value : value;
    }

    private static byte Peek(ReadOnlySpan<byte> data, int position) =>
        position < data.Length ? data[position] : throw new BEncodingException("Unexpected end of bencoded data.");

    private protected static void WriteAscii(Stream stream, string text)
    {
        var bytes = Encoding.ASCII.GetBytes(text);
        stream.Write(bytes, 0, bytes.Length);
    }
}

public sealed class BEncodedString(byte[] bytes) : BEncodedValue, IEquatable<BEncodedString>, IComparable<BEncodedString>
{
    private readonly byte[] _bytes = bytes;

    public BEncodedString(string text) : this(Encoding.UTF8.GetBytes(text)) { }

    public static implicit operator BEncodedString(string text) => new(text);

    public string Text => Encoding.UTF8.GetString(_bytes);
    public ReadOnlySpan<byte> Span => _bytes;

    internal override void Write(Stream stream)
    {
        WriteAscii(stream, _bytes.Length + ":");
        stream.Write(_bytes, 0, _bytes.Length);
    }

    public int CompareTo(BEncodedString? other) => Span.SequenceCompareTo(other!.Span);
    public bool Equals(BEncodedString? other) => other != null && Span.SequenceEqual(other.Span);
    public override bool Equals(object? obj) => Equals(obj as BEncodedString);

    public override int GetHashCode()
    {
        var hash = 17;
        foreach (var b in _bytes) hash = hash * 31 + b;
        return hash;
    }
}

public sealed class BEncodedNumber(long number) : BEncodedValue
{
    public long Number { get; } = number;

    internal override void Write(Stream stream) => WriteAscii(stream, $"i{Number}e");
}

/// <summary>
/// Offers only Add, Count and enumeration. MonoTorrent's BEncodedList is a full
/// IList&lt;BEncodedValue&gt;, with an indexer, Insert and Remove.
/// </summary>
public sealed class BEncodedList : BEncodedValue, IEnumerable<BEncodedValue>
{
    private readonly List<BEncodedValue> _items = [];

    public int Count => _items.Count;
    public void Add(BEncodedValue value) => _items.Add(value);

    internal override void Write(Stream stream)
    {
        stream.WriteByte((byte)'l');
        foreach (var item in _items) item.Write(stream);
        stream.WriteByte((byte)'e');
    }

    public IEnumerator<BEncodedValue> GetEnumerator() => _items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Encodes its keys sorted by their raw bytes, as bencoding requires.</summary>
public sealed class BEncodedDictionary : BEncodedValue, IEnumerable<KeyValuePair<BEncodedString, BEncodedValue>>
{
    private readonly Dictionary<BEncodedString, BEncodedValue> _items = [];

    internal override void Write(Stream stream)
    {
        stream.WriteByte((byte)'d');
        foreach (var pair in _items.OrderBy(p => p.Key))
        {
            pair.Key.Write(stream);
            pair.Value.Write(stream);
        }
        stream.WriteByte((byte)'e');
    }

    /// <summary>
    /// Only these members, the indexer, Count, ContainsKey, Remove, TryGetValue and enumeration,
    /// are offered. MonoTorrent's BEncodedDictionary implements the whole
    /// IDictionary&lt;BEncodedString, BEncodedValue&gt;, including Add, Keys and Values.
    /// </summary>
    public BEncodedValue this[BEncodedString key] { get => _items[key]; set => _items[key] = value; }
    public int Count => _items.Count;
    public bool ContainsKey(BEncodedString key) => _items.ContainsKey(key);
    public bool Remove(BEncodedString key) => _items.Remove(key);
    public bool TryGetValue(BEncodedString key, out BEncodedValue value) => _items.TryGetValue(key, out value!);
    public IEnumerator<KeyValuePair<BEncodedString, BEncodedValue>> GetEnumerator() => _items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
