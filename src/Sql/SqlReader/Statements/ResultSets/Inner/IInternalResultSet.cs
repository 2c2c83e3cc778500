/*
 * A row reader with Read and raw binary access to a column by index.
 */
namespace SqlServerDriver.Backend.Sql.SqlReader.Statements.ResultSets.Inner;

internal interface IInternalResultSet : IValueReader
{
    bool Read();

    object GetSqlBinary(int index);
}
