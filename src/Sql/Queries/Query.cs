/*
 * Base class for the metadata queries. It owns one statement and an optional execution handler.
 * Execute wraps the subclass's ExecuteQuery between the handler's BeforeExecution and
 * AfterExecution calls, then renames columns and attaches value filters on the returned result
 * set. Dispose closes the latest result set and then the statement.
 */
using System;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.ResultSets;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Columns.Filters;
using SqlServerDriver.Backend.Jdbc.Statements;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;

namespace SqlServerDriver.Backend.Sql.Queries;

internal abstract class Query<TStatement, TStatementQuery>
    : IDisposable
    where TStatement : SqlServerStatement<TStatementQuery>
    where TStatementQuery : class, IStatementQuery
{
    protected readonly SqlServerConnection Connection;
    protected readonly TStatement Statement;

    private readonly IQueryExecutionHandler<TStatement, TStatementQuery> _queryExecutionHandler;

    /// <summary>
    /// Holds the result of the latest Execute so that Dispose can close it; it stays null if
    /// Execute was never called.
    /// </summary>
    private SqlServerResultSet _resultSet;

    public abstract string[] ColumnNames { get; }

    public virtual (int, IColumnValueFilter)[] Filters { get; } = Array.Empty<(int, IColumnValueFilter)>();

    protected abstract SqlServerResultSet ExecuteQuery();

    protected Query(SqlServerConnection connection, TStatement statement,
        IQueryExecutionHandler<TStatement, TStatementQuery> queryExecutionHandler = null)
    {
        Connection = connection;
        Statement = statement;
        _queryExecutionHandler = queryExecutionHandler;

        Statement.CloseOnCompletion();
    }

    public SqlServerResultSet Execute()
    {
        _queryExecutionHandler?.BeforeExecution(Connection, Statement);

        try
        {
            _resultSet = ExecuteQuery();

            SetColumnNames(_resultSet);
            SetColumnFilters(_resultSet);
        }
        finally
        {
            // Runs even when execution, renaming or filtering throws, so the handler's after-step
            // always follows its before-step.
            _queryExecutionHandler?.AfterExecution(Connection, Statement);
        }

        return _resultSet;
    }

    private void SetColumnNames(SqlServerResultSet resultSet)
    {
        if (ColumnNames == null)
        {
            return;
        }

        // Renames by position: entry i replaces the name of result column i, so an empty array
        // keeps every server-given name.
        for (var i = 0; i < ColumnNames.Length; i++)
        {
            resultSet.SetColumnName(i, ColumnNames[i]);
        }
    }

    private void SetColumnFilters(SqlServerResultSet resultSet)
    {
        if (Filters == null)
        {
            return;
        }

        // Each pair is (column index, filter), for example (5, DataTypeColumnValueFilter.Instance)
        // in the routine-column queries.
        foreach (var (columnIndex, filter) in Filters)
        {
            resultSet.AddColumnFilter(columnIndex, filter);
        }
    }

    public void Dispose()
    {
        _resultSet?.Close();
        Statement.Close();
    }
}
