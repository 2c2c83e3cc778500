/*
 * Hooks around running a statement on a connection, with one call before execution and one after.
 */
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries;

internal interface IQueryExecutionHandler<in TStatement, TStatementQuery>
{
    void BeforeExecution(SqlServerConnection connection, TStatement statement);

    void AfterExecution(SqlServerConnection connection, TStatement statement);
}
