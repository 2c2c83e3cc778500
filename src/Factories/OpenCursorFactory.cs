/*
 * Chooses how the results of an executed statement are read. A cursor handle of zero selects a
 * client cursor built from the reader alone, and any other handle selects a server cursor keyed by
 * that handle.
 */
using SqlServerDriver.Backend.Enums;
using SqlServerDriver.Backend.Sql.Cursors.Open;
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Sql.SqlReader;

namespace SqlServerDriver.Backend.Factories;

internal class OpenCursorFactory : IOpenCursorFactory
{
    private readonly ClientOpenCursor.Factory _clientOpenCursorFactory;
    private readonly ServerOpenCursor.Factory _serverOpenCursorFactory;

    public OpenCursorFactory(
        ClientOpenCursor.Factory clientOpenCursorFactory,
        ServerOpenCursor.Factory serverOpenCursorFactory
    )
    {
        _clientOpenCursorFactory = clientOpenCursorFactory;
        _serverOpenCursorFactory = serverOpenCursorFactory;
    }

    public OpenCursor CreateCursor(
        CursorType type,
        CursorConcurrency concurrency,
        int cursorHandle,
        int rowsCount,
        StatementsReader dataReader
    )
    {
        // For a client cursor, type, concurrency and rowsCount are not used.
        if (cursorHandle == 0) return _clientOpenCursorFactory(dataReader);
        return _serverOpenCursorFactory(dataReader, cursorHandle, type, concurrency, rowsCount);
    }
}
