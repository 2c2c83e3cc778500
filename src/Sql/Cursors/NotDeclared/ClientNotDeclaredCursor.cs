/*
 * Turns queries into client-side cursors. Open runs the SQL text directly as a command and wraps
 * its reader in a ClientOpenCursor. Prepare sends a prepare command built from the parameter
 * definition and SQL, then wraps the statement handle it returns in a ClientPreparedCursor. The
 * second Prepare overload wraps a handle that already exists without any server call. Both cursor
 * kinds come from injected factory delegates.
 */
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;
using SqlServerDriver.Backend.Sql.Cursors.Open;
using SqlServerDriver.Backend.Sql.Cursors.Prepared;

namespace SqlServerDriver.Backend.Sql.Cursors.NotDeclared;

internal class ClientNotDeclaredCursor : NotDeclaredCursor
{
    private readonly SqlServerConnection _connection;
    private readonly ClientPreparedCursor.Factory _clientPreparedCursorFactory;
    private readonly ClientOpenCursor.Factory _clientOpenCursorFactory;

    public delegate ClientNotDeclaredCursor Factory();

    public ClientNotDeclaredCursor(
        SqlServerConnection connection,
        ClientPreparedCursor.Factory clientPreparedCursorFactory,
        ClientOpenCursor.Factory clientOpenCursorFactory
    )
    {
        _connection = connection;
        _clientPreparedCursorFactory = clientPreparedCursorFactory;
        _clientOpenCursorFactory = clientOpenCursorFactory;
    }

    public override OpenCursor Open(StatementQuery query)
    {
        using (var command = _connection.CreateQueryCommand(System.Data.CommandType.Text, query.Sql))
        {
            command.UseCancellationToken(query.CancellationToken);
            command.UseTimeout(query.Timeout);
            // The reader from Execute is handed to the open cursor, whose Close releases it with
            // CloseSilently.
            return _clientOpenCursorFactory.Invoke(command.Execute());
        }
    }
    
    public override PreparedCursor Prepare(PreparedStatementQuery query)
    {
        using (var command = _connection.CreateSpPrepareCommand())
        {
            command.UseTimeout(query.Timeout);
            command.UseCancellationToken(query.CancellationToken);
            command.UseParametersDefinition(query.ParametersDefinition);
            command.UseSql(query.Sql);
            command.Execute();
            // The handle can only be read after Execute has run, because it comes back from the
            // prepare call.
            int statementHandle = command.GetReturnedStatementHandle();
            return _clientPreparedCursorFactory.Invoke(query, statementHandle);
        }
    }

    /// <summary>
    /// Reuses an existing statement handle, so no prepare command is created or executed here.
    /// </summary>
    internal override PreparedCursor Prepare(PreparedStatementQuery query, int statementHandle)
    {
        return _clientPreparedCursorFactory.Invoke(query, statementHandle);
    }
}
