// Stand-in for the contracts library JdbcDriver.Backend.Contracts, which can't be had here: only the types and members the project uses.
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using JdbcDriver.Backend.Contracts.Models;

namespace JdbcDriver.Backend.Contracts.Translators;

/// <summary>Turns the values the driver reads into the responses the host receives.</summary>
public static class RdResponseTranslator
{
    public static RdGetValueResponse ToResponse(this object? value, int sqlType) => value switch
    {
        null or DBNull => new RdNullResponse(),
        INullable { IsNull: true } => new RdNullResponse(),
        string s => new RdGetStringResponse(s),
        bool b => new RdGetBooleanResponse(b),
        byte b => new RdGetByteResponse(b),
        short s => new RdGetShortResponse(s),
        int i => new RdGetIntResponse(i),
        long l => new RdGetLongResponse(l),
        float f => new RdGetFloatResponse(f),
        double d => new RdGetDoubleResponse(d),
        byte[] bytes => new RdGetBytesResponse(bytes),
        Date date => new RdGetDateResponse(date),
        DateTime dateTime when sqlType == (int)SqlDbType.Date => new RdGetDateResponse(new Date(dateTime)),
        DateTime dateTime => new RdGetDateTimeResponse(dateTime),
        TimeSpan time => new RdGetTimeResponse(time),
        DateTimeOffset offset => new RdGetDateTimeOffsetResponse(offset),
        SqlDecimal sqlDecimal => new RdGetBigDecimalResponse(sqlDecimal.ToString()),
        decimal number => new RdGetBigDecimalResponse(number.ToString(CultureInfo.InvariantCulture)),
        Guid guid => new RdGetGuidResponse(guid),
        _ => new RdGetStringResponse(Convert.ToString(value, CultureInfo.InvariantCulture))
    };
}

/// <summary>Turns the values the host sends into the values the driver binds.</summary>
public static class RdRequestTranslator
{
    public static object? ToValue(RdSetValue value) => value.Value switch
    {
        RdNullResponse => null,
        RdGetBigDecimalResponse { Value: { } text } => decimal.Parse(text, CultureInfo.InvariantCulture),
        RdGetStringResponse s => s.Value,
        RdGetBooleanResponse b => b.Value,
        RdGetByteResponse b => b.Value,
        RdGetShortResponse s => s.Value,
        RdGetIntResponse i => i.Value,
        RdGetLongResponse l => l.Value,
        RdGetFloatResponse f => f.Value,
        RdGetDoubleResponse d => d.Value,
        RdGetBytesResponse bytes => bytes.Value,
        RdGetDateResponse date => date.Value?.Value,
        RdGetTimeResponse time => time.Value,
        RdGetDateTimeResponse dateTime => dateTime.Value,
        RdGetDateTimeOffsetResponse offset => offset.Value,
        RdGetTimeOffsetResponse offset => offset.Value,
        RdGetGuidResponse guid => guid.Value,
        _ => throw new ArgumentOutOfRangeException(nameof(value), value.Value, "Unknown value")
    };
}
