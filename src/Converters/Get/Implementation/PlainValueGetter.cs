using System.Data;
using System.Data.SqlTypes;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Sql.SqlReader;

namespace SqlServerDriver.Backend.Converters.Get.Implementation;

/// <summary>
/// Getter of the SQL types that need no conversion beyond unwrapping: strings, tinyint, uniqueidentifier, time,
/// the wrapped value of a sql_variant, user-defined types
/// </summary>
internal class PlainValueGetter : ISpecificValueGetter
{
    /// <summary>
    /// A new array on each access; ValueGetterProvider reads it once, when it is built.
    /// </summary>
    public IEnumerable<SqlDbType> From => new[]
    {
        SqlDbType.Char,
        SqlDbType.NChar,
        SqlDbType.VarChar,
        SqlDbType.NVarChar,
        SqlDbType.Text,
        SqlDbType.NText,
        SqlDbType.Xml,
        SqlDbType.Json,
        SqlDbType.TinyInt,
        SqlDbType.UniqueIdentifier,
        SqlDbType.Time,
        SqlDbType.Variant,
        SqlDbType.Udt,
        SqlDbType.Structured,
        SqlDbType.Vector
    };

    public object? GetValue(int index, IValueReader reader)
    {
        var value = reader.GetSqlValue(index);
        // Both null and DBNull become null before any unwrapping.
        return value is null or DBNull ? null : Get(value);
    }

    public object? GetValue(SqlParameter sqlParameter)
    {
        var value = sqlParameter.SqlValue;
        return value is null or DBNull ? null : Get(value);
    }

    /// <summary>
    /// A null Sql* wrapper becomes null. Any other INullable is unwrapped through a public Value
    /// property found by reflection, or returned as is when it has none. Values that are not
    /// INullable pass through unchanged.
    /// </summary>
    private static object? Get(object value)
    {
        return value switch
        {
            INullable { IsNull: true } => null,
            // SqlString, SqlByte, SqlGuid, SqlXml and the Sql* value a sql_variant wraps all hold it in Value
            INullable sqlValue => sqlValue.GetType().GetProperty(nameof(SqlString.Value))?.GetValue(sqlValue) ?? sqlValue,
            _ => value
        };
    }
}
