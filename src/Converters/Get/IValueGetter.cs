/*
 * Reads one value, either from a reader's column by index or from a SqlParameter.
 */
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Sql.SqlReader;

namespace SqlServerDriver.Backend.Converters.Get;

internal interface IValueGetter
{
    object? GetValue(int index, IValueReader reader);

    object? GetValue(SqlParameter sqlParameter);
}
