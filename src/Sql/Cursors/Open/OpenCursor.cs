/*
 * Base type for a cursor that is already open. It holds the connection and entity factory for
 * subclasses, and records the cursor type, concurrency and row count fixed at construction.
 * Callers fetch rows by pushing them into an IRowsReceiver, with a requested row count and a
 * cancellation token. They pass the metadata from GetMetadata back into the fetch and row-change
 * methods, so each subclass can map columns.
 */
using JdbcDriver.Backend.Contracts.Interfaces;
using SqlServerDriver.Backend.Enums;
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Metadata;
using SqlServerDriver.Backend.Sql.SqlReader.Statements;

namespace SqlServerDriver.Backend.Sql.Cursors.Open;

internal abstract class OpenCursor
{
    protected readonly SqlServerConnection Connection;
    protected readonly IJdbcEntitiesFactory JdbcEntitiesFactory;

    protected OpenCursor(
        SqlServerConnection connection,
        IJdbcEntitiesFactory jdbcEntitiesFactory,
        CursorType cursorType,
        CursorConcurrency cursorConcurrency,
        int rowsCount
    )
    {
        Type = cursorType;
        Concurrency = cursorConcurrency;
        Connection = connection;
        RowsCount = rowsCount;
        JdbcEntitiesFactory = jdbcEntitiesFactory;
    }

    /// <summary>
    /// The row count given at construction; the client-side cursor passes -1 here.
    /// </summary>
    public int RowsCount { get; }

    public CursorType Type { get; }

    public CursorConcurrency Concurrency { get; }
    public abstract void Close();
    public abstract IExecutedStatement? NextResult();
    public abstract ResultSetRowMetadata GetMetadata();

    /// <summary>
    /// Positions are relative to the batch of rows fetched most recently, not to the whole result.
    /// </summary>
    public abstract void DeleteRow(int positionInBatch, ResultSetRowMetadata metadata);
    public abstract void UpdateRow(int positionInBatch, IEnumerable<JdbcDriver.Backend.Contracts.Models.RdSetResultSetColumn> columnsToUpdate,
        ResultSetRowMetadata metadata);

    public abstract void InsertRow(IReadOnlyCollection<JdbcDriver.Backend.Contracts.Models.RdSetResultSetColumn> columnsToInsert,
        ResultSetRowMetadata metadata);

    /// <summary>
    /// Re-reads the current rows; unlike the other fetch methods, it takes no position or row
    /// count.
    /// </summary>
    public abstract void Refresh(
        IRowsReceiver rowsReceiver,
        ResultSetRowMetadata metadata,
        CancellationToken cancellationToken
    );

    public abstract void Absolute(
        IRowsReceiver rowsReceiver,
        int rowPosition,
        int numberOfRowsToFetch,
        ResultSetRowMetadata metadata,
        CancellationToken cancellationToken
    );

    public abstract void First(
        IRowsReceiver rowsReceiver,
        int numberOfRowsToFetch,
        ResultSetRowMetadata metadata,
        CancellationToken cancellationToken
    );

    public abstract void Last(
        IRowsReceiver rowsReceiver,
        int numberOfRowsToFetch,
        ResultSetRowMetadata metadata,
        CancellationToken cancellationToken
    );

    public abstract void Next(
        IRowsReceiver rowsReceiver,
        int numberOfRowsToFetch,
        ResultSetRowMetadata metadata,
        CancellationToken cancellationToken
    );

    public abstract void Previous(
        IRowsReceiver rowsReceiver,
        int numberOfRowsToFetch,
        ResultSetRowMetadata metadata,
        CancellationToken cancellationToken
    );

    public abstract void Relative(
        IRowsReceiver rowsReceiver,
        int rowPosition,
        int numberOfRowsToFetch,
        ResultSetRowMetadata metadata,
        CancellationToken cancellationToken
    );

    /// <summary>
    /// Moves the position without a receiver, so no rows are delivered.
    /// </summary>
    public abstract void BeforeFirst(ResultSetRowMetadata metadata);

    public abstract void AfterLast(ResultSetRowMetadata metadata);
}
