/*
 * Switches the connection to another catalog around one statement execution. BeforeExecution asks
 * the supplied function which catalog the statement needs and switches only when that name is
 * non-empty and differs from the current one, remembering the old catalog. AfterExecution switches
 * back only when a previous catalog was remembered.
 */
using System;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.Statements;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;

namespace SqlServerDriver.Backend.Sql.Queries
{
  internal class ChangeCatalogExecutionHandler<TStatement, TStatementQuery> : IQueryExecutionHandler<TStatement,
    TStatementQuery>
    where TStatement : SqlServerStatement<TStatementQuery>
    where TStatementQuery : class, IStatementQuery
  {
    private readonly Func<TStatement, string> _newCatalogNameFunc;
    private string _previousCatalog;

    public ChangeCatalogExecutionHandler(Func<TStatement, string> newCatalogNameFunc) =>
      _newCatalogNameFunc = newCatalogNameFunc;

    public void BeforeExecution(SqlServerConnection connection, TStatement statement)
    {
      var requestedCatalog = _newCatalogNameFunc(statement);
      if (string.IsNullOrEmpty(requestedCatalog) || connection.Catalog == requestedCatalog)
        return;
      _previousCatalog = connection.Catalog;
      connection.ChangeCatalog(requestedCatalog);
    }

    public void AfterExecution(SqlServerConnection connection, TStatement statement)
    {
      if (_previousCatalog != null)
        connection.ChangeCatalog(_previousCatalog);
    }
  }
}
