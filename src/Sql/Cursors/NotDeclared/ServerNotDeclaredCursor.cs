/*
 * Opens and prepares queries as server cursors through stored procedure commands on the
 * connection. The requested JDBC result set type and concurrency are mapped by
 * CursorUtils.GetCursorParams, and each command runs with the query's timeout and cancellation
 * token. When the server reports FastForwardCursorMessageCode, Open keeps its default cursor
 * values and Prepare uses the client prepared cursor factory instead of the server one.
 */
using SqlServerDriver.Backend.Enums;
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;
using SqlServerDriver.Backend.Sql.Cursors.Open;
using SqlServerDriver.Backend.Sql.Cursors.Prepared;
using SqlServerDriver.Backend.Sql.SqlReader;
using SqlServerDriver.Backend.Sql.Cursors.Utils;

namespace SqlServerDriver.Backend.Sql.Cursors.NotDeclared;

internal class ServerNotDeclaredCursor : NotDeclaredCursor
{
    private const int FastForwardCursorMessageCode = 16954;

    private readonly SqlServerConnection _connection;
    private readonly IOpenCursorFactory _openCursorFactory;
    private readonly ServerPreparedCursor.Factory _serverPreparedCursorFactory;
    private readonly ClientPreparedCursor.Factory _clientPreparedCursorFactory;

    public ServerNotDeclaredCursor(SqlServerConnection connection, IOpenCursorFactory openCursorFactory,
        ServerPreparedCursor.Factory serverPreparedCursorFactory, ClientPreparedCursor.Factory clientPreparedCursorFactory)
    {
        _connection = connection;
        _openCursorFactory = openCursorFactory;
        _serverPreparedCursorFactory = serverPreparedCursorFactory;
        _clientPreparedCursorFactory = clientPreparedCursorFactory;
    }

    public override OpenCursor Open(StatementQuery query)
    {
        // These defaults apply when the fast-forward message arrives: handle 0, row count -1,
        // forward-only and read-only.
        var statementHandle = 0;
        var rowsCount = -1;
        
        var cursorType = CursorType.ForwardOnly;
        var concurrency = CursorConcurrency.Readonly;
        
        var (returnedCursorType, returnedConcurrency) = CursorUtils.GetCursorParams(query.ResultSetType, query.ResultSetConcurrency);

        using var openCommand = _connection.CreateSpCursorOpenCommand();
        openCommand.UseSql(query.Sql);
        openCommand.UseCursorType(returnedCursorType);
        openCommand.UseConcurrency(returnedConcurrency);
        openCommand.UseTimeout(query.Timeout);
        openCommand.UseCancellationToken(query.CancellationToken);
        
        var statementReader = openCommand.Execute();

        // The returned values are read only when the message is absent, and they replace the
        // requested type and concurrency.
        if (!openCommand.ReceivedMessage(FastForwardCursorMessageCode))
        {
            cursorType = openCommand.GetReturnedCursorType();
            concurrency = openCommand.GetReturnedCursorConcurrency();
            statementHandle = openCommand.GetReturnedCursorHandle();
            rowsCount = openCommand.GetReturnedRowsCount();
        }
        
        return _openCursorFactory.CreateCursor(cursorType, concurrency, statementHandle, rowsCount, statementReader);
    }

    public override PreparedCursor Prepare(PreparedStatementQuery query)
    {
        using var prepareCommand = _connection.CreateSpCursorPrepareCommand();
        
        var (returnedCursorType, returnedConcurrency) = CursorUtils.GetCursorParams(query.ResultSetType, query.ResultSetConcurrency);
        
        prepareCommand.UseTimeout(query.Timeout);
        prepareCommand.UseCancellationToken(query.CancellationToken);
        prepareCommand.UseParametersDefinition(query.ParametersDefinition);
        prepareCommand.UseSql(query.Sql);
        prepareCommand.UseCursorType(returnedCursorType);
        prepareCommand.UseConcurrency(returnedConcurrency);
        
        prepareCommand.Execute();

        // The handle is read in both outcomes; only the cursor class built around it depends on
        // the message.
        var statementHandle = prepareCommand.GetReturnedStatementHandle();

        if (prepareCommand.ReceivedMessage(FastForwardCursorMessageCode))
        {
            return _clientPreparedCursorFactory(query, statementHandle);
        }

        return _serverPreparedCursorFactory(query, statementHandle);
    }

    /// <summary>
    /// Used when a handle is already known, such as one from StatementsHandleCache. No prepare
    /// command runs, and a server prepared cursor is always built, whatever message the first
    /// prepare received.
    /// </summary>
    internal override PreparedCursor Prepare(PreparedStatementQuery query, int statementHandle)
    {
        return _serverPreparedCursorFactory(query, statementHandle);
    }

    public delegate ServerNotDeclaredCursor Factory();
}
