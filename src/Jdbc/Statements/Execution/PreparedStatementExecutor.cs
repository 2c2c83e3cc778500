/*
 * Runs a prepared statement. It takes the cursor wrapper chosen by the base class, prepares it
 * with the query, executes the prepared form, and passes the resulting open cursor to the result
 * reader factory.
 */
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Jdbc.Statements.Execution.Interfaces;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;
using SqlServerDriver.Backend.Jdbc.Statements.Readers;
using SqlServerDriver.Backend.Sql.Cursors.NotDeclared;
using SqlServerDriver.Backend.Sql.Cursors.NotDeclared.Cached;

namespace SqlServerDriver.Backend.Jdbc.Statements.Execution;

internal class PreparedStatementExecutor : StatementExecutor,
    IStatementExecutor<PreparedStatementQuery>
{
    public PreparedStatementExecutor(ServerNotDeclaredCursor.Factory serverNotDeclaredCursorFactory,
        ClientNotDeclaredCursor.Factory clientNotDeclaredCursorFactory,
        CachedNotDeclaredCursor.Factory cachedNotDeclaredCursorFactory,
        IStatementExecutionResultReaderFactory resultReaderFactory) :
        base(serverNotDeclaredCursorFactory, clientNotDeclaredCursorFactory, cachedNotDeclaredCursorFactory,
            resultReaderFactory)
    {
    }

    public StatementExecutionResultReader Execute(PreparedStatementQuery statementQuery)
    {
        // Execute is called on the object Prepare returns, not on the cursor itself, so the
        // prepare step has to happen first.
        var openCursor = GetCursor(statementQuery)
            .Prepare(statementQuery)
            .Execute();

        return GetResultReader(statementQuery, openCursor);
    }
}
