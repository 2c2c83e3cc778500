/*
 * Builds an OpenCursor from a server cursor's handle, its type and concurrency flags, its row
 * count and a StatementsReader.
 */
using SqlServerDriver.Backend.Enums;
using SqlServerDriver.Backend.Sql.Cursors.Open;
using SqlServerDriver.Backend.Sql.SqlReader;

namespace SqlServerDriver.Backend.Factories.Interfaces;

internal interface IOpenCursorFactory
{
    OpenCursor CreateCursor(CursorType type, CursorConcurrency concurrency, int cursorHandle, int rowsCount,
        StatementsReader dataReader);
}
