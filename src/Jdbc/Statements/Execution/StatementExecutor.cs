/*
 * Shared base for statement executors. It decides which cursor kind backs a query and builds the
 * result reader for an opened cursor. The server or client cursor is always wrapped by the
 * cached-cursor factory, so subclasses get the cached wrapper in every case. Subclasses call
 * GetCursor, open or prepare and execute it, then pass the open cursor to GetResultReader.
 */
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;
using SqlServerDriver.Backend.Jdbc.Statements.Readers;
using SqlServerDriver.Backend.Sql.Cursors.NotDeclared;
using SqlServerDriver.Backend.Sql.Cursors.NotDeclared.Cached;
using SqlServerDriver.Backend.Sql.Cursors.Open;

namespace SqlServerDriver.Backend.Jdbc.Statements.Execution;

internal abstract class StatementExecutor
{
    /// <summary>
    /// These factories are delegates, invoked on every GetCursor call rather than once at
    /// construction.
    /// </summary>
    private readonly ServerNotDeclaredCursor.Factory _serverNotDeclaredCursorFactory;
    private readonly ClientNotDeclaredCursor.Factory _clientNotDeclaredCursorFactory;
    private readonly CachedNotDeclaredCursor.Factory _cachedNotDeclaredCursorFactory;
    private readonly IStatementExecutionResultReaderFactory _resultReaderFactory;

    protected StatementExecutor(ServerNotDeclaredCursor.Factory serverNotDeclaredCursorFactory,
        ClientNotDeclaredCursor.Factory clientNotDeclaredCursorFactory,
        CachedNotDeclaredCursor.Factory cachedNotDeclaredCursorFactory,
        IStatementExecutionResultReaderFactory resultReaderFactory)
    {
        _serverNotDeclaredCursorFactory = serverNotDeclaredCursorFactory;
        _clientNotDeclaredCursorFactory = clientNotDeclaredCursorFactory;
        _cachedNotDeclaredCursorFactory = cachedNotDeclaredCursorFactory;
        _resultReaderFactory = resultReaderFactory;
    }

    protected NotDeclaredCursor GetCursor(IStatementQuery statementQuery)
    {
        // The query's own ShouldUseServerCursor decides the inner cursor; false falls back to a
        // client cursor.
        if (statementQuery.ShouldUseServerCursor())
            return _cachedNotDeclaredCursorFactory(_serverNotDeclaredCursorFactory());

        return _cachedNotDeclaredCursorFactory(_clientNotDeclaredCursorFactory());
    }

    protected StatementExecutionResultReader GetResultReader(StatementQuery statementQuery,
        OpenCursor openCursor)
    {
        return _resultReaderFactory.GetStatementResultReader(statementQuery, openCursor);
    }
}
