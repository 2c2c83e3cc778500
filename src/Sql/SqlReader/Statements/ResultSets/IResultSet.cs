/*
 * A result set outcome: its column schema, advancing rows with Read, column values, and draining.
 */
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.SqlReader.Statements.ResultSets;

internal interface IResultSet : IExecutedStatement, IValueReader, ICanBeDrained
{
    IReadOnlyList<DbColumn> Schema { get; }

    bool Read();
}
