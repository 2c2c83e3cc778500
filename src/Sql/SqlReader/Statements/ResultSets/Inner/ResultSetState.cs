/*
 * Where reading a result set stands: before the first row, reading, or past the end.
 */
namespace SqlServerDriver.Backend.Sql.SqlReader.Statements.ResultSets.Inner;

internal enum ResultSetState
{
    HasNotReadYet = 0,
    Reading = 1,
    NoMoreRows = 2
}
