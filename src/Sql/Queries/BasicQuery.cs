/*
 * Base for metadata queries sent as plain SQL text. Each instance creates its own forward-only,
 * read-only statement on the connection, and ExecuteQuery runs on it whatever text the subclass
 * returns from GetQuery. An optional execution handler, such as one built by ChangeCatalog, is
 * passed through to the base.
 */
using JdbcDriver.Backend.Contracts.Enums;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.ResultSets;
using SqlServerDriver.Backend.Jdbc.Statements;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;

namespace SqlServerDriver.Backend.Sql.Queries
{
  internal abstract class BasicQuery : Query<SqlServerBasicStatement, StatementQuery>
  {
    protected BasicQuery(SqlServerConnection connection,
      IQueryExecutionHandler<SqlServerBasicStatement, StatementQuery> queryExecutionHandler = null) : base(connection,
      CreateStatement(connection), queryExecutionHandler)
    {
    }

    /// <summary>
    /// The `as` cast yields null if the returned result set is not a SqlServerResultSet.
    /// </summary>
    protected override SqlServerResultSet ExecuteQuery() => Statement.ExecuteQuery(GetQuery()) as SqlServerResultSet;
    protected abstract string GetQuery();

    /// <summary>
    /// The lambda ignores its statement argument, so the target catalog is fixed when the handler
    /// is built.
    /// </summary>
    protected static ChangeCatalogExecutionHandler<SqlServerBasicStatement, StatementQuery> ChangeCatalog(
      string newDatabaseName) =>
      new((_) => newDatabaseName);

    /// <summary>
    /// Static because it is called in the base-constructor argument list, before the instance
    /// exists.
    /// </summary>
    private static SqlServerBasicStatement CreateStatement(SqlServerConnection connection)
    {
      const int maxFieldSize = 0;
      const int maxRows = 0;
      const int fetchSize = 100;
      const FetchDirection fetchDirection = FetchDirection.Forward;
      const int queryTimeout = 0;
      const ExecutionMode executionMode = ExecutionMode.ExecuteSql;

      return connection.CreateStatement(
        executionMode,
        JdbcResultSetType.ForwardOnly,
        JdbcResultSetConcurrency.ReadOnly,
        connection.Holdability,
        maxFieldSize,
        maxRows,
        fetchSize,
        fetchDirection,
        queryTimeout);
    }
  }
}
