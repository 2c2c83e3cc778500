/*
 * Converts SQL Server int values, read from a column or an output parameter, into a boxed int.
 * Null and DBNull become null up front. Anything else goes to Get, which uses TryGet and throws
 * when the value is neither SqlInt32 nor int, so a long or a short is rejected, not converted.
 */
using System.Data;
using System.Data.SqlTypes;
using SqlServerDriver.Backend.Exceptions;
using SqlServerDriver.Backend.Sql.SqlReader;
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Converters.Get;

internal class IntValueGetter: ISpecificValueGetter 
{
    public IEnumerable<SqlDbType> From => new[] {SqlDbType.Int}; 

    public object? GetValue(int index, IValueReader reader)
    {
        var value = reader.GetSqlValue(index);
        return value is null or DBNull ? null : Get(value);
    }

    public object? GetValue(SqlParameter sqlParameter)
    {
        var value = sqlParameter.SqlValue;
        return value is null or DBNull ? null : Get(sqlParameter.SqlValue);
    }

    public bool TryGet(object value, out object? result)
    {
        switch (value)
        {
            //As we've consumed value properly we can leave
            case SqlInt32 sqlInt:
                // A null SqlInt32 returns true with a null result, which Get hands back unchanged
                // instead of throwing.
                result = sqlInt.IsNull ? null : sqlInt.Value;
                return true;
            case int intValue:
                result = intValue;
                return true;
            default:
                //checking reached till that stage means that we return default null value
                result = null;
                return false;
        }
    }

    private object? Get(object value)
    {
        if (TryGet(value, out var result))
        {
            return result;
        }

        throw InvalidSqlValueReadException.OfTypes(value.GetType(), typeof(SqlInt32), typeof(int));
    }
}
