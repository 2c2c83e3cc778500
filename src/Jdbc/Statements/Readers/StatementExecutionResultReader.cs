/*
 * Base for the readers that walk an OpenCursor's results: subclasses decide which result kinds
 * MoveNext stops on, and informational SqlErrors are reported through the Message event.
 */
using SqlServerDriver.Backend.Sql.Cursors.Open;
using Microsoft.Data.SqlClient;
using System;

namespace SqlServerDriver.Backend.Jdbc.Statements.Readers;

internal abstract class StatementExecutionResultReader
{
    protected readonly OpenCursor CurrentCursor;

    protected StatementExecutionResultReader(OpenCursor cursor)
    {
        CurrentCursor = cursor;
    }

    public event Action<SqlError>? Message;

    public abstract OpenCursor GetCursor();

    public abstract int GetUpdateCount();

    public abstract bool IsResultSet();

    public abstract bool MoveNext();

    protected void InfoMessageReceived(SqlError message)
    {
        Message?.Invoke(message);
    }

    /// <summary>
    /// Closes the cursor given at construction; SqlServerStatement unsubscribes from Message before
    /// calling this.
    /// </summary>
    public void Close()
    {
        CurrentCursor.Close();
    }
}
