/*
 * Adapts Query to prepared statements. Each subclass passes a parsed statement, which becomes a
 * forward-only, read-only prepared statement on the given connection, and execution runs that
 * statement. ChangeCatalog builds the optional handler that reads a catalog name from a bound
 * parameter.
 */
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.ResultSets;
using SqlServerDriver.Backend.Jdbc.Statements;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;

namespace SqlServerDriver.Backend.Sql.Queries;

internal abstract class PreparedQuery : Query<SqlServerPreparedStatement, PreparedStatementQuery>
{
    protected PreparedQuery(
        SqlServerConnection connection,
        RdParsedStatement query,
        IQueryExecutionHandler<SqlServerPreparedStatement, PreparedStatementQuery>
            queryExecutionHandler = null
    )
        : base(connection, CreateStatement(connection, query), queryExecutionHandler)
    {
    }

    protected override SqlServerResultSet ExecuteQuery()
    {
        // The `as` cast yields null if the statement returns a result set of another type.
        return Statement.ExecuteQuery() as SqlServerResultSet;
    }

    private static SqlServerPreparedStatement CreateStatement(SqlServerConnection connection,
        RdParsedStatement query)
    {
        return connection.CreatePreparedStatement(
            ExecutionMode.SpDoNotWrapWithExec,
            query,
            JdbcResultSetType.ForwardOnly,
            JdbcResultSetConcurrency.ReadOnly,
            connection.Holdability,
            0, 0, 100, FetchDirection.Forward, 0);
    }

    protected static ChangeCatalogExecutionHandler<SqlServerPreparedStatement, PreparedStatementQuery> ChangeCatalog(
        int parameterIndex)
    {
        // The lambda runs only when the handler calls it, so it sees the value bound at that
        // moment; the cast requires that value to be a string or null.
        return new ChangeCatalogExecutionHandler<SqlServerPreparedStatement, PreparedStatementQuery>(
            statement => (string) statement
                .GetParameter(parameterIndex).InputValue.Value
        );
    }
}
