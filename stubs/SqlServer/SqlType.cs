// Stand-in SQL Server (not SQL Server): SQL Server data types, their TDS TYPE_INFO and value encodings.
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer.StandIn;

/// <summary>A SQL Server type as a column or parameter declares it: name, length (-1 is max), precision, scale.</summary>
internal sealed class SqlType
{
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    private static readonly DateTime DateBase = new(1, 1, 1);
    private static readonly DateTime DateTimeBase = new(1900, 1, 1);

    public string Name { get; }
    public int Length { get; }
    public byte Precision { get; }
    public byte Scale { get; }

    public SqlType(string name, int length = 0, byte precision = 0, byte scale = 0)
    {
        Name = name;
        Length = length;
        Precision = precision;
        Scale = scale;
    }

    public static readonly SqlType Int = new("int");
    public static readonly SqlType BigInt = new("bigint");
    public static readonly SqlType SmallInt = new("smallint");
    public static readonly SqlType Float = new("float");
    public static readonly SqlType NVarCharMax = new("nvarchar", -1);
    public static readonly SqlType VarBinaryMax = new("varbinary", -1);
    public static SqlType NVarChar(int length) => new("nvarchar", length);

    public bool IsMax => Length == -1;
    public bool IsString => Name is "char" or "varchar" or "nchar" or "nvarchar";
    public bool IsUnicode => Name is "nchar" or "nvarchar";
    public bool IsBinary => Name is "binary" or "varbinary";
    public bool IsInteger => Name is "tinyint" or "smallint" or "int" or "bigint";

    /// <summary>Parses a declared type such as "nvarchar(50)", "decimal(10, 2)", "varchar(max)", "sysname".</summary>
    public static SqlType Parse(string declared)
    {
        var match = Regex.Match(declared.Trim(), @"^\[?([A-Za-z_][\w ]*?)\]?\s*(?:\(\s*(max|-?\d+)\s*(?:,\s*(\d+)\s*)?\))?$",
            RegexOptions.IgnoreCase);
        // A declaration that doesn't match the pattern, like any unknown type name further down,
        // becomes nvarchar(max) in this stub, whereas SQL Server rejects it with an error.
        if (!match.Success)
            return NVarCharMax;
        var name = match.Groups[1].Value.Trim().ToLowerInvariant();
        var first = match.Groups[2].Success ? match.Groups[2].Value : null;
        var size = first is null ? (int?)null : first.Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(first);
        var second = match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : 0;
        // Some types are stood in by others here. text, ntext, xml and image become the (max)
        // forms of varchar, nvarchar and varbinary, and sql_variant becomes nvarchar(4000). SQL
        // Server keeps all of these as types of their own, with their own TDS tokens. Without a
        // size, varchar, nvarchar and varbinary always get 30 here, but SQL Server gives them 30
        // only in CAST and CONVERT and 1 in a declaration.
        return name switch
        {
            "integer" => Int,
            "sysname" => NVarChar(128),
            "text" => new SqlType("varchar", -1),
            "ntext" or "xml" => NVarCharMax,
            "image" => VarBinaryMax,
            "timestamp" or "rowversion" => new SqlType("binary", 8),
            "sql_variant" => NVarChar(4000),
            "char" or "varchar" or "nchar" or "nvarchar" or "binary" or "varbinary" =>
                new SqlType(name, size ?? (name.StartsWith("var") || name == "nvarchar" ? 30 : 1)),
            "decimal" or "numeric" => new SqlType(name, 0, (byte)(size ?? 18), (byte)second),
            "time" or "datetime2" or "datetimeoffset" => new SqlType(name, 0, 0, (byte)(size ?? 7)),
            "tinyint" or "smallint" or "int" or "bigint" or "bit" or "money" or "smallmoney" or "float" or "real"
                or "date" or "datetime" or "smalldatetime" or "uniqueidentifier" => new SqlType(name),
            _ => NVarCharMax
        };
    }

    public override string ToString() => Name switch
    {
        _ when IsString || IsBinary => $"{Name}({(IsMax ? "max" : Length.ToString())})",
        "decimal" or "numeric" => $"{Name}({Precision},{Scale})",
        "time" or "datetime2" or "datetimeoffset" => $"{Name}({Scale})",
        _ => Name
    };

    /// <summary>Size in bytes of a fixed value (0 for the variable ones).</summary>
    public int FixedSize => Name switch
    {
        "tinyint" or "bit" => 1,
        "smallint" => 2,
        "int" or "real" or "smallmoney" or "smalldatetime" => 4,
        "bigint" or "float" or "money" or "datetime" => 8,
        "uniqueidentifier" => 16,
        "date" => 3,
        "decimal" or "numeric" => Precision <= 9 ? 5 : Precision <= 19 ? 9 : Precision <= 28 ? 13 : 17,
        _ => 0
    };

    private int TimeLength => Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;

    private byte Token => Name switch
    {
        "tinyint" or "smallint" or "int" or "bigint" => 0x26,
        "bit" => 0x68,
        "decimal" => 0x6A,
        "numeric" => 0x6C,
        "money" or "smallmoney" => 0x6E,
        "float" or "real" => 0x6D,
        "datetime" or "smalldatetime" => 0x6F,
        "uniqueidentifier" => 0x24,
        "date" => 0x28,
        "time" => 0x29,
        "datetime2" => 0x2A,
        "datetimeoffset" => 0x2B,
        "char" => 0xAF,
        "varchar" => 0xA7,
        "nchar" => 0xEF,
        "nvarchar" => 0xE7,
        "binary" => 0xAD,
        "varbinary" => 0xA5,
        _ => throw new NotSupportedException(Name)
    };

    /// <summary>The token of the fixed-length form, which SQL Server uses for the columns that don't allow nulls.</summary>
    private byte? FixedToken => Name switch
    {
        "tinyint" => 0x30, "smallint" => 0x34, "int" => 0x38, "bigint" => 0x7F, "bit" => 0x32, "real" => 0x3B, "float" => 0x3E,
        "money" => 0x3C, "smallmoney" => 0x7A, "datetime" => 0x3D, "smalldatetime" => 0x3A, _ => null
    };

    public void WriteTypeInfo(TdsWriter w, bool nullable = true)
    {
        if (!nullable && FixedToken is { } fixedToken)
        {
            w.Byte(fixedToken);
            return;
        }

        w.Byte(Token);
        switch (Name)
        {
            case "decimal" or "numeric":
                w.Byte((byte)FixedSize);
                w.Byte(Precision);
                w.Byte(Scale);
                break;
            case "time" or "datetime2" or "datetimeoffset":
                w.Byte(Scale);
                break;
            case "date":
                break;
            case var _ when IsString || IsBinary:
                w.UShort(IsMax ? (ushort)0xFFFF : (ushort)(IsUnicode ? Length * 2 : Length));
                if (IsString)
                    w.Bytes(Collation);
                break;
            default:
                w.Byte((byte)FixedSize);
                break;
        }
    }

    public static SqlType ReadTypeInfo(TdsReader r)
    {
        var token = r.Byte();
        switch (token)
        {
            case 0x30: return new SqlType("tinyint");
            case 0x34: return SmallInt;
            case 0x38: return Int;
            case 0x7F: return BigInt;
            case 0x32: return new SqlType("bit");
            case 0x3B: return new SqlType("real");
            case 0x3E: return Float;
            case 0x3C: return new SqlType("money");
            case 0x7A: return new SqlType("smallmoney");
            case 0x3D: return new SqlType("datetime");
            case 0x3A: return new SqlType("smalldatetime");
            case 0x26:
                return r.Byte() switch { 1 => new SqlType("tinyint"), 2 => SmallInt, 4 => Int, _ => BigInt };
            case 0x68: r.Byte(); return new SqlType("bit");
            case 0x6D: return r.Byte() == 4 ? new SqlType("real") : Float;
            case 0x6E: return r.Byte() == 4 ? new SqlType("smallmoney") : new SqlType("money");
            case 0x6F: return r.Byte() == 4 ? new SqlType("smalldatetime") : new SqlType("datetime");
            case 0x24: r.Byte(); return new SqlType("uniqueidentifier");
            case 0x6A or 0x6C or 0x37 or 0x3F:
                r.Byte();
                var precision = r.Byte();
                var scale = r.Byte();
                return new SqlType(token is 0x6C or 0x3F ? "numeric" : "decimal", 0, precision, scale);
            case 0x28: return new SqlType("date");
            case 0x29: return new SqlType("time", 0, 0, r.Byte());
            case 0x2A: return new SqlType("datetime2", 0, 0, r.Byte());
            case 0x2B: return new SqlType("datetimeoffset", 0, 0, r.Byte());
            case 0xA7 or 0xAF or 0xE7 or 0xEF or 0xA5 or 0xAD:
                var maxLength = r.UShort();
                var name = token switch
                {
                    0xA7 => "varchar", 0xAF => "char", 0xE7 => "nvarchar", 0xEF => "nchar", 0xA5 => "varbinary",
                    _ => "binary"
                };
                if (token is not (0xA5 or 0xAD))
                    r.Skip(5);
                var length = maxLength == 0xFFFF ? -1 : token is 0xE7 or 0xEF ? maxLength / 2 : maxLength;
                return new SqlType(name, length);
            case 0xF1:
                if (r.Byte() != 0)
                {
                    r.Skip(r.Byte() * 2);
                    r.Skip(r.Byte() * 2);
                    r.Skip(r.UShort() * 2);
                }
                return new SqlType("xml", -1);
            default:
                throw new NotSupportedException($"TDS type 0x{token:X2}");
        }
    }

    public object? ReadValue(TdsReader r)
    {
        if (Name == "xml")
            return r.Plp() is { } xml ? Encoding.Unicode.GetString(xml) : null;
        if (IsString || IsBinary)
        {
            byte[]? bytes;
            if (IsMax)
                bytes = r.Plp();
            else
            {
                var length = r.UShort();
                bytes = length == 0xFFFF ? null : r.Bytes(length);
            }

            if (bytes is null)
                return null;
            return IsBinary ? bytes : IsUnicode ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
        }

        int size = r.Byte();
        if (size == 0)
            return null;
        var data = r.Bytes(size);
        switch (Name)
        {
            case "tinyint": return data[0];
            case "smallint": return BitConverter.ToInt16(data);
            case "int": return BitConverter.ToInt32(data);
            case "bigint": return BitConverter.ToInt64(data);
            case "bit": return data[0] != 0;
            case "real": return BitConverter.ToSingle(data);
            case "float": return size == 4 ? BitConverter.ToSingle(data) : BitConverter.ToDouble(data);
            case "money":
            case "smallmoney":
                var units = size == 4
                    ? BitConverter.ToInt32(data)
                    : ((long)BitConverter.ToInt32(data, 0) << 32) | BitConverter.ToUInt32(data, 4);
                return units / 10000m;
            case "uniqueidentifier": return new Guid(data);
            case "decimal":
            case "numeric":
                var magnitude = new BigInteger(data.AsSpan(1), isUnsigned: true);
                var value = (decimal)magnitude / (decimal)BigInteger.Pow(10, Scale);
                return data[0] == 1 ? value : -value;
            case "datetime" or "smalldatetime":
                return size == 4
                    ? DateTimeBase.AddDays(BitConverter.ToUInt16(data)).AddMinutes(BitConverter.ToUInt16(data, 2))
                    : DateTimeBase.AddDays(BitConverter.ToInt32(data)).AddTicks(BitConverter.ToUInt32(data, 4) * TimeSpan.TicksPerSecond / 300);
            case "date": return DateBase.AddDays(ReadUnsigned(data, 0, 3));
            case "time": return ReadTime(data, 0);
            case "datetime2":
                return DateBase.AddDays(ReadUnsigned(data, TimeLength, 3)) + ReadTime(data, 0);
            case "datetimeoffset":
                var utc = DateBase.AddDays(ReadUnsigned(data, TimeLength, 3)) + ReadTime(data, 0);
                var offset = TimeSpan.FromMinutes(BitConverter.ToInt16(data, TimeLength + 3));
                return new DateTimeOffset(utc + offset, offset);
            default: throw new NotSupportedException(Name);
        }
    }

    private TimeSpan ReadTime(byte[] data, int start) =>
        TimeSpan.FromTicks(ReadUnsigned(data, start, TimeLength) * (long)Math.Pow(10, 7 - Scale));

    private static long ReadUnsigned(byte[] data, int start, int length)
    {
        long value = 0;
        for (var i = length - 1; i >= 0; i--)
            value = (value << 8) | data[start + i];
        return value;
    }

    private void WriteUnsigned(TdsWriter w, long value, int length)
    {
        for (var i = 0; i < length; i++)
            w.Byte((byte)(value >> (8 * i)));
    }

    /// <summary>Writes a value of this type; <paramref name="textSize"/> cuts (max) values to that many bytes.</summary>
    public void WriteValue(TdsWriter w, object? value, int textSize = -1, bool nullable = true)
    {
        var fixedForm = !nullable && FixedToken is not null;
        void Prefix(int size)
        {
            if (!fixedForm)
                w.Byte((byte)size);
        }

        if (IsString || IsBinary)
        {
            byte[]? bytes = value is null ? null : IsBinary ? Values.ToBytes(value) : Encode(Values.ToText(value));
            if (IsMax)
            {
                if (bytes is not null && textSize > 0 && bytes.Length > textSize)
                    bytes = bytes[..textSize];
                w.Plp(bytes);
            }
            else if (bytes is null)
                w.UShort(0xFFFF);
            else
            {
                var length = IsUnicode ? Length * 2 : Length;
                if (bytes.Length > length)
                    bytes = bytes[..length];
                w.UShort((ushort)bytes.Length);
                w.Bytes(bytes);
            }

            return;
        }

        if (value is null && fixedForm)
            value = 0L;
        if (value is null)
        {
            w.Byte(0);
            return;
        }

        switch (Name)
        {
            case "tinyint" or "smallint" or "int" or "bigint":
                Prefix(FixedSize);
                WriteUnsigned(w, Convert.ToInt64(Values.ToNumber(value)), FixedSize);
                break;
            case "bit":
                Prefix(1);
                w.Byte(Values.ToBool(value) ? (byte)1 : (byte)0);
                break;
            case "real":
                Prefix(4);
                w.Bytes(BitConverter.GetBytes(Convert.ToSingle(Values.ToNumber(value))));
                break;
            case "float":
                Prefix(8);
                w.Bytes(BitConverter.GetBytes(Convert.ToDouble(Values.ToNumber(value))));
                break;
            case "money" or "smallmoney":
                var units = (long)Math.Round(Values.ToDecimal(value) * 10000m);
                Prefix(FixedSize);
                if (FixedSize == 4)
                    w.Int((int)units);
                else
                {
                    w.Int((int)(units >> 32));
                    w.Int((int)(units & 0xFFFFFFFF));
                }
                break;
            case "decimal" or "numeric":
                var number = Math.Round(Values.ToDecimal(value), Scale);
                var scaled = new BigInteger(Math.Abs(number) * (decimal)Math.Pow(10, Scale));
                w.Byte((byte)FixedSize);
                w.Byte(number < 0 ? (byte)0 : (byte)1);
                var magnitude = scaled.ToByteArray(isUnsigned: true);
                var padded = new byte[FixedSize - 1];
                magnitude.AsSpan(0, Math.Min(magnitude.Length, padded.Length)).CopyTo(padded);
                w.Bytes(padded);
                break;
            case "uniqueidentifier":
                w.Byte(16);
                w.Bytes(Values.ToGuid(value).ToByteArray());
                break;
            case "date":
                w.Byte(3);
                WriteUnsigned(w, (Values.ToDateTime(value).Date - DateBase).Days, 3);
                break;
            case "time":
                w.Byte((byte)TimeLength);
                WriteTime(w, Values.ToTime(value));
                break;
            case "datetime2":
                var dateTime = Values.ToDateTime(value);
                w.Byte((byte)(TimeLength + 3));
                WriteTime(w, dateTime.TimeOfDay);
                WriteUnsigned(w, (dateTime.Date - DateBase).Days, 3);
                break;
            case "datetimeoffset":
                var offsetValue = Values.ToDateTimeOffset(value);
                var utc = offsetValue.UtcDateTime;
                w.Byte((byte)(TimeLength + 5));
                WriteTime(w, utc.TimeOfDay);
                WriteUnsigned(w, (utc.Date - DateBase).Days, 3);
                w.UShort((ushort)(short)offsetValue.Offset.TotalMinutes);
                break;
            case "datetime" or "smalldatetime":
                var moment = Values.ToDateTime(value);
                Prefix(FixedSize);
                if (FixedSize == 4)
                {
                    w.UShort((ushort)(moment.Date - DateTimeBase).Days);
                    w.UShort((ushort)moment.TimeOfDay.TotalMinutes);
                }
                else
                {
                    w.Int((moment.Date - DateTimeBase).Days);
                    w.Int((int)(moment.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond));
                }
                break;
            default:
                throw new NotSupportedException(Name);
        }
    }

    private void WriteTime(TdsWriter w, TimeSpan time) =>
        WriteUnsigned(w, time.Ticks / (long)Math.Pow(10, 7 - Scale), TimeLength);

    /// <summary>
    /// Non-Unicode text is always encoded as Latin-1 here, and ReadValue decodes it the same way,
    /// while SQL Server uses the code page of the column's collation.
    /// </summary>
    private byte[] Encode(string text) => IsUnicode ? Encoding.Unicode.GetBytes(text) : Encoding.Latin1.GetBytes(text);

    /// <summary>The type that a column of SQLite values of one storage class gets when nothing declares it.</summary>
    public static SqlType Of(object? value) => value switch
    {
        long l when l is > int.MaxValue or < int.MinValue => BigInt,
        long or int or short or byte or bool => Int,
        double or float => Float,
        byte[] => VarBinaryMax,
        _ => NVarCharMax
    };
}
