/*
 * Unwraps the typed value from an Rd result-set column: ExtractValue matches the wrapper's
 * concrete response type and returns its Value as an object, and GetValue casts that to the
 * caller's T.
 */
using System;
using JdbcDriver.Backend.Contracts.Models;

namespace SqlServerDriver.Backend.Utils;

public static class RdExtensions
{
    /// <summary>
    /// For value types the cast is an unboxing, so T must match the stored type exactly: an
    /// RdGetIntResponse read as long throws InvalidCastException, and a null response read as a
    /// non-nullable value type throws NullReferenceException.
    /// </summary>
    public static T GetValue<T>(this RdGetResultSetColumn rdColumn) => (T)ExtractValue(rdColumn);
    
    private static object? ExtractValue(this RdGetResultSetColumn rdColumn)
    {
        // RdNullResponse maps to null; any response type not listed raises
        // ArgumentOutOfRangeException.
        return rdColumn.Value switch
        {
            RdGetStringResponse stringRes => stringRes.Value,
            RdGetBooleanResponse booleanRes => booleanRes.Value,
            RdGetByteResponse byteRes => byteRes.Value,
            RdGetShortResponse shortRes => shortRes.Value,
            RdGetIntResponse intRes => intRes.Value,
            RdGetLongResponse longRes => longRes.Value,
            RdGetFloatResponse floatRes => floatRes.Value,
            RdGetDoubleResponse doubleRes => doubleRes.Value,
            RdGetBytesResponse bytesRes => bytesRes.Value,
            RdGetDateResponse dateRes => dateRes.Value,
            RdGetTimeResponse timeRes => timeRes.Value,
            RdGetDateTimeResponse dateTimeRes => dateTimeRes.Value,
            RdGetBigDecimalResponse bigDecimalRes => bigDecimalRes.Value,
            RdGetDateTimeOffsetResponse dateTimeOffsetRes => dateTimeOffsetRes.Value,
            RdGetTimeOffsetResponse timeOffsetRes => timeOffsetRes.Value,
            RdGetGuidResponse guidRes => guidRes.Value,
            RdNullResponse => null,
            _ => throw new ArgumentOutOfRangeException(nameof(rdColumn))
        };
    }
}
