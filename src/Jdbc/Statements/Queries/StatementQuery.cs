/*
 * Describes one statement execution (method, mode, result set type and concurrency, SQL, timeout)
 * together with a cancellation source whose token the executor can observe; Cancel signals that
 * token. ShouldUseServerCursor decides from these settings whether results need a server cursor.
 */
using SqlServerDriver.Backend.Enums;
using JdbcDriver.Backend.Contracts.Enums;
using System;
using System.Threading;

namespace SqlServerDriver.Backend.Jdbc.Statements.Queries;

internal class StatementQuery : IStatementQuery
{
    private readonly CancellationTokenSource _cancellationTokenSource;

    public StatementQuery(
        ExecutionMethod executionMethod,
        ExecutionMode executionMode,
        JdbcResultSetType resultSetType,
        JdbcResultSetConcurrency resultSetConcurrency,
        string sql,
        int timeout)
    {
        ExecutionMethod = executionMethod;
        ExecutionMode = executionMode;
        ResultSetType = resultSetType;
        ResultSetConcurrency = resultSetConcurrency;
        Sql = sql;
        Timeout = timeout;

        // Each query owns its own source, so cancelling one query does not touch another.
        _cancellationTokenSource = new CancellationTokenSource();
    }

    public ExecutionMethod ExecutionMethod { get; }
    public ExecutionMode ExecutionMode { get; }
    public JdbcResultSetType ResultSetType { get; }
    public JdbcResultSetConcurrency ResultSetConcurrency { get; }
    public string Sql { get; }

    public int Timeout { get; }

    public CancellationToken CancellationToken => _cancellationTokenSource.Token;

    public void Cancel()
    {
        _cancellationTokenSource.Cancel();
    }

    /// <summary>
    /// RPC mode, forward-only read-only results, and update or batch methods all rule out a cursor;
    /// otherwise only SQL starting with select or execute uses one, e.g. a non-forward-only query
    /// "SELECT * FROM t" in non-RPC mode gives true.
    /// </summary>
    public bool ShouldUseServerCursor()
    {
        if (ExecutionMode == ExecutionMode.Rpc)
            return false;

        if (ResultSetType == JdbcResultSetType.ForwardOnly &&
            ResultSetConcurrency == JdbcResultSetConcurrency.ReadOnly)
            return false;

        if (ExecutionMethod is ExecutionMethod.Update or ExecutionMethod.Batch)
            return false;

        // Only the leading keyword is matched, ignoring case; leading whitespace or a comment
        // before it gives false.
        return Sql.StartsWith("select", StringComparison.OrdinalIgnoreCase) ||
               Sql.StartsWith("execute", StringComparison.OrdinalIgnoreCase);
    }
}
