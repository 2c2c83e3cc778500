/*
 * Wraps one fetched row and reads typed column values by position or by name. Names are turned
 * into positions through the shared row metadata, and both paths end in the same bounds check.
 */
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Exceptions.Utils;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Metadata;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Jdbc.ResultSets.Row;

internal class SqlServerResultSetRow
{
    private readonly RdGetResultSetRow _rdRow;
    private readonly ResultSetRowMetadata _metadata;

    public SqlServerResultSetRow(RdGetResultSetRow rdRow, ResultSetRowMetadata metadata)
    {
        _rdRow = rdRow;
        _metadata = metadata;
    }

    public T GetValue<T>(int index)
    {
        // The null-forgiving operator only silences the compiler, so a stored null can still come
        // back when T is nullable.
        return GetColumn(index).GetValue<T>()!;
    }

    public T GetValue<T>(string name)
    {
        return GetColumn(name).GetValue<T>()!;
    }

    private RdGetResultSetColumn GetColumn(string name)
    {
        var index = _metadata.GetColumnIndex(name);
        return GetColumn(index);
    }

    private RdGetResultSetColumn GetColumn(int index)
    {
        // Name lookups pass through here too, so an index from GetColumnIndex outside 0..Count-1
        // raises the same column-not-found error as a bad position.
        if (index < 0 || index >= _rdRow.Columns.Count)
            throw ExpectedExceptionFactory.ColumnNotFound(index);

        return _rdRow.Columns[index];
    }
}
