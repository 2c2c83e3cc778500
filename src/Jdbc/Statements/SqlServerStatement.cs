/*
 * Base for JDBC-style statements over SQL Server: holds result set settings, runs a query through
 * an IStatementExecutor, and keeps the returned reader as its only execution state. Execute,
 * ExecuteQuery, ExecuteUpdate and ExecuteBatch each clean up the previous reader first, then
 * execute and advance to the first result; GetNextResult, GetResultSet and GetUpdateCount read
 * from that same reader afterwards. Info messages from the reader are converted and fired on
 * InfoMessage. Closing terminates the LifetimeDefinition, which runs Cleanup, and after
 * CloseOnCompletion the statement closes itself when its last result set closes.
 */
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using SqlServerDriver.Backend.Exceptions.Utils;
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Jdbc.Statements.Execution.Interfaces;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;
using SqlServerDriver.Backend.Jdbc.Statements.Readers;
using SqlServerDriver.Backend.Jdbc.Statements.Utils;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Exceptions;
using JdbcDriver.Backend.Contracts.Interfaces;
using JdbcDriver.Backend.Contracts.Models;
using Microsoft.Data.SqlClient;
using System;

namespace SqlServerDriver.Backend.Jdbc.Statements;

internal abstract class SqlServerStatement<TQuery> : ISqlServerStatement where TQuery : class, IStatementQuery
{
    private readonly Signal<ServerInformationMessage> _infoMessageSignal = new();
    protected readonly SqlServerConnection Connection;
    protected readonly LifetimeDefinition LifetimeDefinition;
    /// <summary>
    /// Volatile so a Cancel call from another thread sees the query that DoExecution recorded.
    /// </summary>
    private volatile TQuery? _currentQuery;
    private readonly IJdbcEntitiesFactory _entitiesFactory;
    private readonly IStatementExecutor<TQuery> _executor;
    private StatementExecutionResultReader? _lastExecutionResultReader;
    private bool _isCloseOnCompletion;
    /// <summary>
    /// Number of open result sets created from this statement, kept by OnResultSetCreated and
    /// OnResultSetClosed.
    /// </summary>
    private int _childResultSetsCount;

    protected SqlServerStatement(
        ExecutionMode executionMode,
        JdbcResultSetType resultSetType,
        JdbcResultSetConcurrency concurrency,
        JdbcResultSetHoldability holdability,
        int maxFieldSize,
        int maxRows,
        int fetchSize,
        FetchDirection fetchDirection,
        int queryTimeout,
        LifetimeDefinition lifetimeDefinition,
        SqlServerConnection connection,
        IJdbcEntitiesFactory entitiesFactory,
        IStatementExecutor<TQuery> executor)
    {
        // The requested holdability must equal the connection's; a mismatch throws before any
        // field is set.
        if (connection.Holdability != holdability)
            throw ExpectedExceptionFactory.InvalidStatementHoldability();

        ExecutionMode = executionMode;
        FetchSize = fetchSize;
        FetchDirection = fetchDirection;
        QueryTimeout = queryTimeout;
        Type = resultSetType;
        Concurrency = concurrency;
        Holdability = holdability;
        MaxRows = maxRows;
        MaxFieldSize = maxFieldSize;

        Connection = connection;
        LifetimeDefinition = lifetimeDefinition;
        _entitiesFactory = entitiesFactory;
        _executor = executor;

        // Cleanup is tied to lifetime termination, so terminating the definition, through Close or
        // any other caller, closes the current reader.
        lifetimeDefinition.Lifetime.OnTermination(Cleanup);
    }

    public ISource<ServerInformationMessage> InfoMessage => _infoMessageSignal;

    public JdbcResultSetConcurrency Concurrency { get; }

    public JdbcResultSetHoldability Holdability { get; }

    public JdbcResultSetType Type { get; }

    public ExecutionMode ExecutionMode { get; }

    public int FetchSize { get; set; }

    public FetchDirection FetchDirection { get; set; }

    public int QueryTimeout { get; set; }
    public int MaxRows { get; set; }
    public int MaxFieldSize { get; set; }

    /// <summary>
    /// Does nothing when nothing has executed or after Cleanup has cleared the query.
    /// </summary>
    public void Cancel()
    {
        _currentQuery?.Cancel();
    }

    /// <summary>
    /// An ExecutionResult built from -1 means no further results, both when nothing was executed
    /// and when the reader is exhausted.
    /// </summary>
    public ExecutionResult GetNextResult()
    {
        if (_lastExecutionResultReader is null ||
            !_lastExecutionResultReader.MoveNext())
            return new ExecutionResult(-1);

        return _lastExecutionResultReader.IsResultSet()
            ? new ExecutionResult(GetResultSet()!)
            : new ExecutionResult(_lastExecutionResultReader.GetUpdateCount());
    }

    /// <summary>
    /// Each call asks the factory for a new result set over the reader's cursor; nothing is cached
    /// here.
    /// </summary>
    public IJdbcResultSet? GetResultSet()
    {
        if (_lastExecutionResultReader is null ||
            !_lastExecutionResultReader.IsResultSet())
            return null!;

        return _entitiesFactory.CreateResultSet(
            this,
            _lastExecutionResultReader.GetCursor(),
            FetchSize,
            LifetimeDefinition.Lifetime,
            Connection.Holdability);
    }

    public int GetUpdateCount()
    {
        return _lastExecutionResultReader?.GetUpdateCount() ?? -1;
    }

    public void Close()
    {
        // The handler registered in the constructor runs Cleanup as part of termination.
        LifetimeDefinition.Terminate();
    }

    public void CloseOnCompletion()
    {
        _isCloseOnCompletion = true;
    }

    public void OnResultSetCreated()
    {
        _childResultSetsCount++;
    }

    /// <summary>
    /// After CloseOnCompletion, closing the last open result set closes the statement; e.g. two
    /// created and one closed leaves the count at 1 and the statement open.
    /// </summary>
    public void OnResultSetClosed()
    {
        _childResultSetsCount--;
        if (_isCloseOnCompletion && _childResultSetsCount == 0)
            Close();
    }

    protected ExecutionResult Execute(TQuery query)
    {
        // Only one reader is tracked, so the previous execution's reader is closed before a new
        // one starts.
        Cleanup();
        // Query-capable executions push the row and field-size limits to the connection;
        // ExecuteUpdate and ExecuteBatch instead reset max rows to 0.
        ApplyMaxRows();
        ApplyFieldSize();

        var reader = DoExecution(query);
        // Advances to the first result; if there is none, IsResultSet is false and the result
        // carries GetUpdateCount, which is then -1.
        reader.MoveNext();
        return reader.IsResultSet()
            ? new ExecutionResult(GetResultSet()!)
            : new ExecutionResult(GetUpdateCount());
    }

    protected IJdbcResultSet ExecuteQuery(TQuery query)
    {
        Cleanup();
        ApplyMaxRows();
        ApplyFieldSize();

        DoExecution(query).MoveNext();
        // If the first step reached no result set, GetResultSet returns null and an exception is
        // thrown.
        return GetResultSet() ?? throw ExpectedExceptionFactory.ResultSetNotReceived("Query");
    }

    protected int ExecuteUpdate(TQuery query)
    {
        Cleanup();
        ResetMaxRows();

        DoExecution(query).MoveNext();
        // Reads the count the first MoveNext stopped on, or -1 when it stopped on nothing.
        return GetUpdateCount();
    }

    protected ExecuteBatchResult ExecuteBatch(TQuery query, int numberOfStatements)
    {
        Cleanup();
        ResetMaxRows();

        // A slot left at -3 belongs to a statement whose result raised an error or was never
        // reached because results ran out, e.g. three statements with the second failing give [1,
        // -3, 1] when each success affects one row.
        var updateCounts = new int[numberOfStatements];
        Array.Fill(updateCounts, -3);
        Exception? error = null;

        DoExecution(query);
        for (var i = 0; i < updateCounts.Length; i++)
        {
            try
            {
                if (!_lastExecutionResultReader!.MoveNext())
                    break;
            }
            catch (Exception e) when (e is SqlException or ExpectedException)
            {
                error = e;
                continue;
            }

            var updateCount = _lastExecutionResultReader!.GetUpdateCount();
            // A count of -1 is reported as -2.
            updateCounts[i] = updateCount == -1
                ? -2
                : updateCount;
        }

        return new ExecuteBatchResult(updateCounts, error);
    }

    private void ApplyFieldSize()
    {
        Connection.SetFieldSize(MaxFieldSize);
    }

    private void ApplyMaxRows()
    {
        Connection.SetMaxRows(MaxRows);
    }

    /// <summary>
    /// Unsubscribing before closing keeps messages from the old reader away from InfoMessage; with
    /// no reader only _currentQuery is cleared.
    /// </summary>
    private void Cleanup()
    {
        _currentQuery = null;

        var readerTemp = _lastExecutionResultReader;
        if (readerTemp is not null)
        {
            readerTemp.Message -= OnMessage;
            readerTemp.Close();
        }

        _lastExecutionResultReader = null;
    }

    private void ResetMaxRows()
    {
        Connection.SetMaxRows(0);
    }

    private StatementExecutionResultReader DoExecution(TQuery query)
    {
        // The query is recorded before the executor runs so Cancel can reach it during that call.
        _currentQuery = query;
        _lastExecutionResultReader = _executor.Execute(query);
        _lastExecutionResultReader.Message += OnMessage;
        return _lastExecutionResultReader;
    }

    /// <summary>
    /// Converts the SqlError into a ServerInformationMessage with its text, number and a state code
    /// derived from it, and fires it to InfoMessage subscribers.
    /// </summary>
    private void OnMessage(SqlError error)
    {
        var sqlServerError = new ServerInformationMessage(
            error.Message,
            error.Number,
            SqlServerErrorStateCodeProvider.GetStateCode(error));
        _infoMessageSignal.Fire(sqlServerError);
    }
}
