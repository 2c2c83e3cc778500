/*
 * Adapts a Microsoft.Data.SqlClient SqlConnection to the driver's IJdbcConnection contract.
 * Initialize must run first: it opens the connection, records the session defaults and builds the
 * metadata object. Each setter compares the requested value with a cached one and sends a command
 * only when they differ, updating the cache after Execute returns. Every command is created
 * through LastExecutedCommandManager, which calls Drain on the previously executed command as soon
 * as a newer one begins executing. Close terminates the lifetime, and Cleanup, registered on it,
 * then drains and disposes the last command and closes the SqlConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Interfaces;
using JdbcDriver.Backend.Contracts.Models;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Exceptions;
using SqlServerDriver.Backend.Exceptions.Utils;
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Jdbc.Statements;
using SqlServerDriver.Backend.Jdbc.Statements.Parameters;
using SqlServerDriver.Backend.Jdbc.Statements.Utils;
using SqlServerDriver.Backend.Sql;
using SqlServerDriver.Backend.Sql.Commands;
using SqlServerDriver.Backend.Sql.Queries;
using SqlServerDriver.Backend.Translators;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Jdbc;

internal class SqlServerConnection : IJdbcConnection
{
    /// <summary>
    /// Holds a reference to the single registered command that most recently started executing, and
    /// calls Drain on it when another registered command starts.
    /// </summary>
    private class LastExecutedCommandManager : IDisposable 
    {
        private readonly Lifetime _lifetime;
        private ICommand? _lastExecutedCommand;

        public LastExecutedCommandManager(Lifetime lifetime)
        {
            _lifetime = lifetime;
        }

        public T Register<T>(T command) where T : ICommand
        {
            // AdviseOnce drops the subscription after its first firing. A command executed a
            // second time is not tracked again, even if other commands ran in between.
            command.BeforeExecuted.AdviseOnce(_lifetime, _ =>
            {
                // The previous command is drained before its reference is overwritten, so no
                // tracked command is dropped without Drain having been called on it.
                _lastExecutedCommand?.Drain();
                _lastExecutedCommand = command;
            });

            return command;
        }

        /// <summary>
        /// Only the currently tracked command is drained and disposed here; commands replaced
        /// earlier are not disposed by this manager.
        /// </summary>
        public void Dispose()
        {
            _lastExecutedCommand?.Drain();
            _lastExecutedCommand?.Dispose();
        }
    }

    /// <summary>
    /// Starts at -1, the same value SetFieldSize stores for an input of 0. A first call with 0 or
    /// -1 therefore sends no command.
    /// </summary>
    private int _maxFieldSize = -1;
    /// <summary>
    /// Fields marked null! are assigned only in Initialize; any member used before that call
    /// dereferences null.
    /// </summary>
    private LifetimeDefinition _lifetimeDefinition = null!;
    private LastExecutedCommandManager _lastExecutedCommandManager = null!;
    private IValueGetterProvider _valueGetterProvider = null!;
    private IJdbcEntitiesFactory _entitiesFactory = null!;
    /// <summary>
    /// Starts at 0, so SetMaxRows(0) before any other call returns without sending a command.
    /// </summary>
    private int _maxRows;
    private SqlConnection _sqlConnection = null!;

    public IJdbcDatabaseMetadata Metadata { get; private set; } = null!;

    public SqlServerVersion ServerVersion { get; private set; } = null!;

    public string ConnectionString => _sqlConnection.ConnectionString;

    public string Catalog { get; private set; } = null!;

    public JdbcTransactionIsolation IsolationLevel { get; private set; } = default!;

    public JdbcResultSetHoldability Holdability { get; private set; } = default!;

    public RdConnectionState State => _sqlConnection.State.ToJdbcConnectionState();

    /// <summary>
    /// Like IsolationLevel and Holdability, this holds the value last applied by this class. It is
    /// seeded in Initialize and never read back from the server.
    /// </summary>
    public bool IsAutoCommitMode { get; private set; } = default!;

    public Lifetime Lifetime => _lifetimeDefinition.Lifetime;

    public void ChangeAutoCommitMode(bool autoCommit)
    {
        // Repeating the current mode sends nothing to the server.
        if (IsAutoCommitMode == autoCommit)
            return;

        CommandBase<int> command;
        if (autoCommit == false)
            command = CreateDisableAutoCommitCommand();
        else
            command = CreateEnableAutoCommitCommand();

        using (command)
            command.Execute();
        // Set only after Execute returns. If Execute throws, the cached mode keeps its old value
        // and a later call retries.
        IsAutoCommitMode = autoCommit;
    }

    public void ChangeTransactionIsolationLevel(JdbcTransactionIsolation isolation)
    {
        if (IsolationLevel == isolation)
            return;

        using var command = CreateSetIsolationLevelCommand(isolation);

        command.Execute();
        IsolationLevel = isolation;
    }

    public void ChangeCatalog(string catalog)
    {
        // String == is an ordinal, case-sensitive comparison, so changing from "master" to
        // "Master" still sends a command.
        if (Catalog == catalog)
            return;

        using var command = CreateSetCatalogCommand(catalog);

        command.Execute();
        Catalog = catalog;
    }

    public void SetMaxRows(int value)
    {
        // The cache is updated after execution, so a failed command leaves _maxRows at its
        // previous value.
        if (_maxRows == value)
            return;

        using var command = CreateSetMaxRowsCommand(value);

        command.Execute();
        _maxRows = value;
    }

    public void SetFieldSize(int fieldSize)
    {
        // Maps 0 to -1 before comparing. For example, SetFieldSize(0) on a fresh connection sees
        // -1 == -1 and returns, while SetFieldSize(100) executes the command and caches 100.
        fieldSize = fieldSize == 0 ? -1 : fieldSize;
        if (_maxFieldSize == fieldSize)
            return;

        using var command = CreateSetFieldSizeCommand(fieldSize);

        command.Execute();
        _maxFieldSize = fieldSize;
    }

    /// <summary>
    /// Rollback, commit and savepoint calls keep no cached state, so each call always executes its
    /// command.
    /// </summary>
    public void RollbackTransaction()
    {
        using var command = CreateRollbackCommand();

        command.Execute();
    }

    public void RollbackTransaction(string savepointName)
    {
        using var command = CreateRollbackToSavepointCommand(savepointName);

        command.Execute();
    }

    public void CommitTransaction()
    {
        using var command = CreateCommitCommand();

        command.Execute();
    }

    public void SetSavepoint(string name)
    {
        using var command = CreateSetSavepointCommand(name);

        command.Execute();
    }

    /// <summary>
    /// Only the first chunk from Next() is read, and the schema name is column 0 of its first row.
    /// </summary>
    public string GetSchema()
    {
        var chunk = new DefaultSchemaQuery(this).Execute().Next();

        if (chunk.Count == 0)
            throw ExpectedExceptionFactory.CantGetSchema();

        // A chunk with no rows and a null value in that column both end in the same CantGetSchema
        // exception.
        return chunk.ElementAt(0).GetValue<string>(0) ?? throw ExpectedExceptionFactory.CantGetSchema();
    }

    public void ChangeResultSetHoldability(JdbcResultSetHoldability holdability)
    {
        if (Holdability == holdability)
            return;

        using var command = CreateSetHoldabilityCommand(holdability);

        command.Execute();
        Holdability = holdability;
    }

    /// <summary>
    /// The public overloads forward with ExecutionMode.Default. The internal overloads let driver
    /// code choose the mode and get the concrete statement type back.
    /// </summary>
    public IJdbcBasicStatement CreateStatement(
        JdbcResultSetType resultSetType,
        JdbcResultSetConcurrency concurrency,
        JdbcResultSetHoldability holdability,
        int maxFieldSize,
        int maxRows,
        int fetchSize,
        FetchDirection fetchDirection,
        int queryTimeout)
    {
        return CreateStatement(
            ExecutionMode.Default,
            resultSetType,
            concurrency,
            holdability,
            maxFieldSize,
            maxRows,
            fetchSize,
            fetchDirection,
            queryTimeout);
    }

    internal SqlServerBasicStatement CreateStatement(
        ExecutionMode executionMode,
        JdbcResultSetType resultSetType,
        JdbcResultSetConcurrency concurrency,
        JdbcResultSetHoldability holdability,
        int maxFieldSize,
        int maxRows,
        int fetchSize,
        FetchDirection fetchDirection,
        int queryTimeout)
    {
        // Statements receive the connection's Lifetime rather than one of their own from this
        // class.
        return _entitiesFactory.CreateStatement(
            executionMode,
            _lifetimeDefinition.Lifetime,
            resultSetType,
            concurrency,
            holdability,
            maxFieldSize,
            maxRows,
            fetchSize,
            fetchDirection,
            queryTimeout);
    }

    public IJdbcPreparedStatement CreatePreparedStatement(
        RdParsedStatement rdParsedStatement,
        JdbcResultSetType resultSetType,
        JdbcResultSetConcurrency concurrency,
        JdbcResultSetHoldability holdability,
        int maxFieldSize,
        int maxRows,
        int fetchSize,
        FetchDirection fetchDirection,
        int queryTimeout)
    {
        return CreatePreparedStatement(
            ExecutionMode.Default,
            rdParsedStatement,
            resultSetType,
            concurrency,
            holdability,
            maxFieldSize,
            maxRows,
            fetchSize,
            fetchDirection,
            queryTimeout);
    }

    internal SqlServerPreparedStatement CreatePreparedStatement(
        ExecutionMode executionMode,
        RdParsedStatement rdParsedStatement,
        JdbcResultSetType resultSetType,
        JdbcResultSetConcurrency concurrency,
        JdbcResultSetHoldability holdability,
        int maxFieldSize,
        int maxRows,
        int fetchSize,
        FetchDirection fetchDirection,
        int queryTimeout)
    {
        return _entitiesFactory.CreatePreparedStatement(
            executionMode,
            rdParsedStatement,
            _lifetimeDefinition.Lifetime,
            resultSetType,
            concurrency,
            holdability,
            maxFieldSize,
            maxRows,
            fetchSize,
            fetchDirection,
            queryTimeout);
    }

    public IJdbcCallableStatement CreateCallableStatement(
        RdParsedStatement rdParsedStatement,
        JdbcResultSetType resultSetType,
        JdbcResultSetConcurrency concurrency,
        JdbcResultSetHoldability holdability,
        int maxFieldSize,
        int maxRows,
        int fetchSize,
        FetchDirection fetchDirection,
        int queryTimeout)
    {
        // Same forwarding pattern as CreateStatement and CreatePreparedStatement, with the parsed
        // statement passed through unchanged.
        return CreateCallableStatement(
            ExecutionMode.Default,
            rdParsedStatement,
            resultSetType,
            concurrency,
            holdability,
            maxFieldSize,
            maxRows,
            fetchSize,
            fetchDirection,
            queryTimeout);
    }

    internal SqlServerCallableStatement CreateCallableStatement(
        ExecutionMode executionMode,
        RdParsedStatement rdParsedStatement,
        JdbcResultSetType resultSetType,
        JdbcResultSetConcurrency concurrency,
        JdbcResultSetHoldability holdability,
        int maxFieldSize,
        int maxRows,
        int fetchSize,
        FetchDirection fetchDirection,
        int queryTimeout)
    {
        return _entitiesFactory.CreateCallableStatement(
            executionMode,
            rdParsedStatement,
            _lifetimeDefinition.Lifetime,
            resultSetType,
            concurrency,
            holdability,
            maxFieldSize,
            maxRows,
            fetchSize,
            fetchDirection,
            queryTimeout);
    }

    public bool IsValid()
    {
        // Closed is the zero value of ConnectionState, so HasFlag(Closed) would be true for every
        // state; that is why equality is used. Open, Connecting, Executing and Fetching without
        // Broken all count as valid.
        return _sqlConnection.State.HasFlag(ConnectionState.Broken) is false &&
               _sqlConnection.State != ConnectionState.Closed;
    }

    public void Close()
    {
        // Terminating the definition runs Cleanup, registered in Initialize, along with anything
        // else bound to this Lifetime.
        _lifetimeDefinition.Terminate();
    }

    /// <summary>
    /// Each Create*Command factory builds its command over the shared SqlConnection and registers
    /// it before returning. Callers execute and dispose the returned command.
    /// </summary>
    internal SpCursorOpenCommand CreateSpCursorOpenCommand()
    {
        var command = new SpCursorOpenCommand(_sqlConnection, _valueGetterProvider);

        return _lastExecutedCommandManager.Register(command);
    }

    internal SpCursorExecuteCommand CreateSpCursorExecuteCommand()
    {
        var command = new SpCursorExecuteCommand(_sqlConnection, _valueGetterProvider);

        return _lastExecutedCommandManager.Register(command);
    }

    internal SpCursorPrepareCommand CreateSpCursorPrepareCommand()
    {
        var command = new SpCursorPrepareCommand(_sqlConnection);

        return _lastExecutedCommandManager.Register(command);
    }

    internal SpCursorCommand CreateSpCursorCommand()
    {
        var command = new SpCursorCommand(_sqlConnection);

        return _lastExecutedCommandManager.Register(command);
    }

    internal SpCursorCloseCommand CreateSpCursorCloseCommand()
    {
        var command = new SpCursorCloseCommand(_sqlConnection);

        return _lastExecutedCommandManager.Register(command);
    }

    /// <summary>
    /// The savepoint name is passed straight to the command; this class does no validation or
    /// quoting of it.
    /// </summary>
    internal SetSavepointCommand CreateSetSavepointCommand(string savepointName)
    {
        var command = new SetSavepointCommand(_sqlConnection, savepointName);

        return _lastExecutedCommandManager.Register(command);
    }

    internal CommitCommand CreateCommitCommand()
    {
        var command = new CommitCommand(_sqlConnection);

        return _lastExecutedCommandManager.Register(command);
    }

    internal SetFieldSizeCommand CreateSetFieldSizeCommand(int size)
    {
        var command = new SetFieldSizeCommand(_sqlConnection, size);

        return _lastExecutedCommandManager.Register(command);
    }

    internal SetCatalogCommand CreateSetCatalogCommand(string catalog)
    {
        var command = new SetCatalogCommand(_sqlConnection, catalog);

        return _lastExecutedCommandManager.Register(command);
    }

    internal RollbackToSavepointCommand CreateRollbackToSavepointCommand(string savepointName)
    {
        var command = new RollbackToSavepointCommand(_sqlConnection, savepointName);

        return _lastExecutedCommandManager.Register(command);
    }

    internal SetMaxRowsCommand CreateSetMaxRowsCommand(int rows)
    {
        var command = new SetMaxRowsCommand(_sqlConnection, rows);

        return _lastExecutedCommandManager.Register(command);
    }

    internal SetIsolationLevelCommand CreateSetIsolationLevelCommand(JdbcTransactionIsolation isolation)
    {
        var command = new SetIsolationLevelCommand(_sqlConnection, isolation);

        return _lastExecutedCommandManager.Register(command);
    }

    internal SetHoldabilityCommand CreateSetHoldabilityCommand(JdbcResultSetHoldability holdability)
    {
        var command = new SetHoldabilityCommand(_sqlConnection, holdability);

        return _lastExecutedCommandManager.Register(command);
    }

    internal DisableAutoCommitCommand CreateDisableAutoCommitCommand()
    {
        var command = new DisableAutoCommitCommand(_sqlConnection);

        return _lastExecutedCommandManager.Register(command);
    }

    internal EnableAutoCommitCommand CreateEnableAutoCommitCommand()
    {
        var command = new EnableAutoCommitCommand(_sqlConnection);

        return _lastExecutedCommandManager.Register(command);
    }

    internal RollbackCommand CreateRollbackCommand()
    {
        var command = new RollbackCommand(_sqlConnection);

        return _lastExecutedCommandManager.Register(command);
    }

    /// <summary>
    /// Unlike SpExecuteCommand and the cursor commands that return rows, SpPrepareCommand gets no
    /// value getter provider.
    /// </summary>
    internal SpPrepareCommand CreateSpPrepareCommand()
    {
        var command = new SpPrepareCommand(_sqlConnection);

        return _lastExecutedCommandManager.Register(command);
    }

    internal SpExecuteCommand CreateSpExecuteCommand()
    {
        var command = new SpExecuteCommand(_sqlConnection, _valueGetterProvider);

        return _lastExecutedCommandManager.Register(command);
    }

    internal SpCursorFetchCommand CreateSpCursorFetchCommand()
    {
        var command = new SpCursorFetchCommand(_sqlConnection, _valueGetterProvider);

        return _lastExecutedCommandManager.Register(command);
    }

    /// <summary>
    /// Commands that produce rows get _valueGetterProvider so they can read column values;
    /// NonQueryCommand below does not.
    /// </summary>
    internal QueryCommand CreateQueryCommand(CommandType commandType, string commandText)
    {
        var command = new QueryCommand(_sqlConnection, _valueGetterProvider, commandType, commandText);

        return _lastExecutedCommandManager.Register(command);
    }

    internal NonQueryCommand CreateNonQueryCommand(CommandType commandType, string commandText)
    {
        var command = new NonQueryCommand(_sqlConnection, commandType, commandText);

        return _lastExecutedCommandManager.Register(command);
    }

    /// <summary>
    /// Builds the parameter-declaration text for the given parameters by running BuildParamList on
    /// a temporary SqlCommand. A null list is replaced by an empty array, giving the definition for
    /// no parameters.
    /// </summary>
    internal string GetParametersDefinition(IReadOnlyList<SqlServerStatementParameter>? parameters)
    {
        var parms = parameters != null ? parameters.ToSqlParameters() : Array.Empty<SqlParameter>();
        using var sqlCommand = _sqlConnection.CreateCommand();

        sqlCommand.Parameters.AddRange(parms);
        var parametersDefinition = sqlCommand.BuildParamList();

        // Detaches the SqlParameter objects before the command is disposed, since SqlClient allows
        // a parameter to belong to only one parameter collection at a time.
        sqlCommand.Parameters.Clear();

        return parametersDefinition;
    }

    internal void Initialize(
        string connectionString,
        LifetimeDefinition lifetimeDefinition,
        IValueGetterProvider valueGetterProvider,
        IJdbcEntitiesFactory entitiesFactory)
    {
        _valueGetterProvider = valueGetterProvider;
        _entitiesFactory = entitiesFactory;
        _lifetimeDefinition = lifetimeDefinition;
        // Cleanup is registered before Open. If Open throws, terminating the lifetime still closes
        // the SqlConnection, which is assigned before Open is called.
        _lifetimeDefinition.Lifetime.OnTermination(Cleanup);
        // The manager is created before any command can be built, because every factory method
        // registers through it.
        _lastExecutedCommandManager = new LastExecutedCommandManager(lifetimeDefinition.Lifetime);

        Open(connectionString);

        // Taken from the opened connection, so Catalog reflects the database actually selected,
        // including one chosen by the server when the connection string names none.
        Catalog = _sqlConnection.Database;
        // These values are assumed for a fresh session rather than queried from the server. Later
        // Change* calls compare against them, so a request for ReadCommitted right after
        // Initialize sends nothing.
        IsolationLevel = JdbcTransactionIsolation.ReadCommitted;
        Holdability = JdbcResultSetHoldability.CloseCursorsAtCommit;
        IsAutoCommitMode = true;
        // SqlConnection.ServerVersion is only available on an open connection, so this must follow
        // Open.
        ServerVersion = new SqlServerVersion(_sqlConnection.ServerVersion);

        // Metadata is created last and shares the connection's Lifetime.
        Metadata = _entitiesFactory.CreateDatabaseMetadata(_lifetimeDefinition.Lifetime);
    }

    private void Open(string connectionString)
    {
        _sqlConnection = new SqlConnection(connectionString);
        _sqlConnection.Open();
    }

    private void Cleanup()
    {
        // The tracked command is drained and disposed while the connection is still open, and only
        // then is the connection closed.
        _lastExecutedCommandManager.Dispose();
        _sqlConnection?.Close();
    }
}
