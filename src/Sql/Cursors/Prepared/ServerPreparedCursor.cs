/*
 * Executes a prepared statement handle as a server cursor. Execute turns the query's result-set
 * type and concurrency into cursor parameters, runs a cursor execute command with the handle and
 * the converted parameters, and reads back the cursor type, concurrency, handle and row count. It
 * then sets output parameter values and wraps everything in a ServerOpenCursor. GetCloseCommand
 * only builds SQL text that releases the prepared handle.
 */
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Enums;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;
using SqlServerDriver.Backend.Jdbc.Statements.Utils;
using SqlServerDriver.Backend.Sql.Commands;
using SqlServerDriver.Backend.Sql.Cursors.Open;
using SqlServerDriver.Backend.Sql.Cursors.Utils;

namespace SqlServerDriver.Backend.Sql.Cursors.Prepared;

internal class ServerPreparedCursor : PreparedCursor
{
    private readonly SqlServerConnection _connection;
    private readonly ServerOpenCursor.Factory _serverOpenCursorFactory;
    private readonly PreparedStatementQuery _query;
    private readonly int _statementHandle;

    public delegate ServerPreparedCursor Factory(PreparedStatementQuery query, int statementHandle);

    public ServerPreparedCursor(
        SqlServerConnection connection,
        ServerOpenCursor.Factory serverOpenCursorFactory,
        PreparedStatementQuery query,
        int statementHandle
    )
    {
        _connection = connection;
        _serverOpenCursorFactory = serverOpenCursorFactory;
        _query = query;
        _statementHandle = statementHandle;
    }

    public override int StatementHandle => _statementHandle;

    public override string GetCloseCommand()
    {
        // Returns the text only; the caller decides when to run it.
        return $"EXEC sp_cursorunprepare {StatementHandle};";
    }

    public override OpenCursor Execute()
    {
        (CursorType cursorType, CursorConcurrency cursorConcurrency) = CursorUtils.GetCursorParams(
            _query.ResultSetType,
            _query.ResultSetConcurrency
        );
        using SpCursorExecuteCommand command = _connection.CreateSpCursorExecuteCommand();
        SqlParameter[] parameters = JdbcStatementUtils.ToSqlParameters(_query.Parameters);
        command.UseTimeout(_query.Timeout);
        command.UseCancellationToken(_query.CancellationToken);
        command.UseStatementHandle(_statementHandle);
        command.UseCursorType(cursorType);
        command.UseConcurrency(cursorConcurrency);
        command.UseParametersForStatement(parameters);
        var dataReader = command.Execute();
        // The returned type and concurrency, not the requested ones, are passed to the open
        // cursor, and they may differ.
        CursorType returnedCursorType = command.GetReturnedCursorType();
        CursorConcurrency returnedCursorConcurrency = command.GetReturnedCursorConcurrency();
        int cursorHandle = command.GetReturnedCursorHandle();
        int rowCount = command.GetReturnedRowsCount();
        // Runs after the returned values are read and before the reader is handed to the open
        // cursor. It receives the query's parameters, the SqlParameters that were sent, and the
        // reader.
        SetOutParameterValues(_query.Parameters, parameters, dataReader);
        return _serverOpenCursorFactory.Invoke(dataReader, cursorHandle, returnedCursorType, returnedCursorConcurrency, rowCount);
    }
}
