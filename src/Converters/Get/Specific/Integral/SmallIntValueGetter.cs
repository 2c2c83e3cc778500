/*
 * Converts SQL Server smallint values from a result-set column or an output parameter into a boxed
 * short. Null and DBNull map to null first. Get then requires TryGet to recognise a SqlInt16 or
 * short and throws InvalidSqlValueReadException otherwise, so an int is not narrowed to short
 * here.
 */
using System.Data;
using System.Data.SqlTypes;
using SqlServerDriver.Backend.Exceptions;
using SqlServerDriver.Backend.Sql.SqlReader;
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Converters.Get;

internal class SmallIntValueGetter: ISpecificValueGetter 
{
    public IEnumerable<SqlDbType> From => new[] {SqlDbType.SmallInt}; 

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
            case SqlInt16 sqlShort:
                // A SqlInt16 carrying SQL NULL yields null with true. Value is read only for a
                // non-null wrapper.
                result = sqlShort.IsNull ? null : sqlShort.Value;
                return true;
            case short shortValue:
                result = shortValue;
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

        throw InvalidSqlValueReadException.OfTypes(value.GetType(), typeof(short), typeof(SqlInt16));
    }
}
