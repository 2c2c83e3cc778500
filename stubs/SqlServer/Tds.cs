// Stand-in SQL Server (not SQL Server): reading requests and writing response tokens of the TDS protocol.
using System.Text;

namespace SqlServer.StandIn;

/// <summary>Reads the little-endian fields of one TDS message.</summary>
internal sealed class TdsReader(byte[] data, int position = 0)
{
    public int Position { get; set; } = position;
    public bool AtEnd => Position >= data.Length;

    public byte Byte() => data[Position++];

    public ushort UShort()
    {
        var value = BitConverter.ToUInt16(data, Position);
        Position += 2;
        return value;
    }

    public int Int()
    {
        var value = BitConverter.ToInt32(data, Position);
        Position += 4;
        return value;
    }

    public byte[] Bytes(int count)
    {
        var value = data[Position..(Position + count)];
        Position += count;
        return value;
    }

    public void Skip(int count) => Position += count;

    public string Chars(int count) => Encoding.Unicode.GetString(Bytes(count * 2));

    public string BVarChar() => Chars(Byte());

    /// <summary>A partially length-prefixed value: total length, then chunks up to a zero chunk.</summary>
    public byte[]? Plp()
    {
        var total = BitConverter.ToUInt64(data, Position);
        Position += 8;
        if (total == ulong.MaxValue)
            return null;
        var result = new List<byte>();
        for (int chunk; (chunk = Int()) > 0;)
            result.AddRange(Bytes(chunk));
        return result.ToArray();
    }
}

/// <summary>A result column: its name and type, and where a cursor's column comes from.</summary>
internal sealed class Column(string name, SqlType type)
{
    public string Name { get; set; } = name;
    public SqlType Type { get; set; } = type;
    public bool Nullable { get; set; } = true;
    public string? BaseTable { get; set; }
    public string? BaseColumn { get; set; }
}

/// <summary>Writes response tokens; the session cuts them into packets.</summary>
internal sealed class TdsWriter
{
    public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;

    private readonly MemoryStream _stream = new();

    public int TextSize { get; set; } = -1;
    public long Length => _stream.Length;

    public byte[] ToArray() => _stream.ToArray();

    public void Byte(byte value) => _stream.WriteByte(value);

    public void Bytes(byte[] value) => _stream.Write(value);

    public void UShort(ushort value) => _stream.Write(BitConverter.GetBytes(value));

    public void Int(int value) => _stream.Write(BitConverter.GetBytes(value));

    public void Long(long value) => _stream.Write(BitConverter.GetBytes(value));

    public void BVarChar(string value)
    {
        Byte((byte)value.Length);
        Bytes(Encoding.Unicode.GetBytes(value));
    }

    public void UsVarChar(string value)
    {
        UShort((ushort)value.Length);
        Bytes(Encoding.Unicode.GetBytes(value));
    }

    public void Plp(byte[]? value)
    {
        if (value is null)
        {
            Long(-1);
            return;
        }

        Long(value.Length);
        if (value.Length > 0)
        {
            Int(value.Length);
            Bytes(value);
        }

        Int(0);
    }

    /// <summary>A token whose body is preceded by its ushort length.</summary>
    private void Sized(byte token, Action<TdsWriter> body)
    {
        var inner = new TdsWriter();
        body(inner);
        Byte(token);
        UShort((ushort)inner.Length);
        Bytes(inner.ToArray());
    }

    public void EnvChange(byte type, string newValue, string oldValue) => Sized(0xE3, w =>
    {
        w.Byte(type);
        w.BVarChar(newValue);
        w.BVarChar(oldValue);
    });

    public void CollationChange() => Sized(0xE3, w =>
    {
        w.Byte(7);
        w.Byte((byte)SqlType.Collation.Length);
        w.Bytes(SqlType.Collation);
        w.Byte(0);
    });

    /// <summary>
    /// The version bytes sent here are fixed whatever the client asked for, while SQL Server
    /// answers with the TDS version it settles on from the client's login request.
    /// </summary>
    public void LoginAck() => Sized(0xAD, w =>
    {
        w.Byte(1);
        w.Bytes([0x74, 0x00, 0x00, 0x04]);
        w.BVarChar("Microsoft SQL Server");
        w.Bytes([16, 0, 0x03, 0xE8]);
    });

    public void Message(bool error, int number, byte state, byte severity, string text) => Sized(error ? (byte)0xAA : (byte)0xAB, w =>
    {
        w.Int(number);
        w.Byte(state);
        w.Byte(severity);
        w.UsVarChar(text);
        // Server name, procedure name and line number are fixed values in this stub, while SQL
        // Server reports its own name, the procedure that raised the message and the line it came
        // from.
        w.BVarChar("standin");
        w.BVarChar("");
        w.Int(1);
    });

    public void Done(ushort status, ushort command, long count, byte token = 0xFD)
    {
        Byte(token);
        UShort(status);
        UShort(command);
        Long(count);
    }

    public void ColMetadata(IReadOnlyList<Column> columns)
    {
        Byte(0x81);
        UShort((ushort)columns.Count);
        foreach (var column in columns)
        {
            Int(0);
            UShort((ushort)((column.Nullable ? 0x01 : 0) | (column.BaseTable is null ? 0 : 0x08)));
            column.Type.WriteTypeInfo(this, column.Nullable);
            BVarChar(column.Name);
        }
    }

    /// <summary>TABNAME and COLINFO: the base table of each column, as a cursor reports it.</summary>
    public void BaseTables(IReadOnlyList<Column> columns)
    {
        var tables = columns.Where(c => c.BaseTable is not null).Select(c => c.BaseTable!).Distinct().ToList();
        Sized(0xA4, w =>
        {
            foreach (var table in tables)
            {
                w.Byte(2);
                // Every base table is reported in schema dbo here, whereas SQL Server reports each
                // table's own schema.
                w.UsVarChar("dbo");
                w.UsVarChar(table);
            }
        });
        Sized(0xA5, w =>
        {
            for (var i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                w.Byte((byte)(i + 1));
                w.Byte(column.BaseTable is null ? (byte)0 : (byte)(tables.IndexOf(column.BaseTable) + 1));
                w.Byte(column.BaseColumn is null ? (byte)0x04 : column.BaseColumn != column.Name ? (byte)0x20 : (byte)0);
                if (column.BaseColumn is not null && column.BaseColumn != column.Name)
                    w.BVarChar(column.BaseColumn);
            }
        });
    }

    public void Row(IReadOnlyList<Column> columns, object?[] values)
    {
        Byte(0xD1);
        for (var i = 0; i < columns.Count; i++)
            columns[i].Type.WriteValue(this, values[i], TextSize, columns[i].Nullable);
    }

    public void ReturnValue(ushort ordinal, string name, SqlType type, object? value)
    {
        Byte(0xAC);
        UShort(ordinal);
        BVarChar(name);
        Byte(1);
        Int(0);
        UShort(0x01);
        type.WriteTypeInfo(this);
        type.WriteValue(this, value);
    }

    public void ReturnStatus(int value)
    {
        Byte(0x79);
        Int(value);
    }
}
