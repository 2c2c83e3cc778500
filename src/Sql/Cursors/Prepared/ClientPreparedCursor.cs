/*
 * Runs a statement already prepared on the server under a numeric handle, and supplies the text
 * that unprepares it. Execute builds an sp_execute command from the query's timeout, cancellation
 * token, handle and converted parameters. After running it, Execute copies values from the reader
 * back into the query's parameters. It then hands the reader to the injected factory.
 */
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;
using SqlServerDriver.Backend.Jdbc.Statements.Utils;
using SqlServerDriver.Backend.Sql.Commands;
using SqlServerDriver.Backend.Sql.Cursors.Open;
using SqlServerDriver.Backend.Sql.SqlReader;

namespace SqlServerDriver.Backend.Sql.Cursors.Prepared;

internal class ClientPreparedCursor(
    SqlServerConnection connection,
    PreparedStatementQuery query,
    ClientOpenCursor.Factory clientOpenCursorFactory,
    int statementHandle) : PreparedCursor
{
    public override int StatementHandle { get; } = statementHandle;

    public override string GetCloseCommand()
    {
        return $"EXEC sp_unprepare {StatementHandle};";
    }

    public override OpenCursor Execute()
    {
        // The command is disposed when Execute returns, after the factory has received the reader.
        using var command = connection.CreateSpExecuteCommand();
        var parameters = query.Parameters.ToSqlParameters();

        command.UseTimeout(query.Timeout);
        command.UseCancellationToken(query.CancellationToken);
        command.UseStatementHandle(StatementHandle);
        command.UseParametersForStatement(parameters);
        var reader = command.Execute();
        SetOutParameterValues(query.Parameters, parameters, reader);
        return clientOpenCursorFactory(reader);
    }

    public delegate ClientPreparedCursor Factory(PreparedStatementQuery query, int statementHandle);
}
