/*
 * Presents an open cursor as a JDBC-style result set. Every navigation and edit call goes to the
 * cursor along with the current fetch size and the column metadata captured once in the
 * constructor. That metadata instance is shared across calls, so column renames and value filters
 * set here apply to every later fetch. Construction tells the parent statement that a result set
 * exists, and the lifetime's termination, which Close triggers, tells it the set has closed. The
 * internal Next gathers one batch into a list and turns it into typed rows for in-process readers.
 */
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Interfaces;
using JdbcDriver.Backend.Contracts.Models;
using JetBrains.Lifetimes;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Columns.Filters;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Metadata;
using SqlServerDriver.Backend.Jdbc.Statements;
using SqlServerDriver.Backend.Sql.Cursors;
using SqlServerDriver.Backend.Sql.Cursors.Open;
using SqlServerDriver.Backend.Sql.Cursors.Utils;
using SqlServerDriver.Backend.Translators;
using SqlServerDriver.Backend.Utils;
using FetchDirection = JdbcDriver.Backend.Contracts.Enums.FetchDirection;

namespace SqlServerDriver.Backend.Jdbc.ResultSets;

internal class SqlServerResultSet : IJdbcResultSet
{
    private readonly OpenCursor _cursor;
    private readonly LifetimeDefinition _lifetimeDefinition;
    private readonly ResultSetRowMetadata _metadata;

    public SqlServerResultSet(int fetchSize, JdbcResultSetHoldability holdability, ISqlServerStatement parent,
        OpenCursor cursor, LifetimeDefinition lifetimeDefinition)
    {
        _cursor = cursor;
        _lifetimeDefinition = lifetimeDefinition;

        FetchSize = fetchSize;
        // Starts as Forward whatever the cursor type; the setter may change it later.
        FetchDirection = FetchDirection.Forward;
        Holdability = holdability;

        Type = _cursor.Type.ToResultSetType();
        Concurrency = _cursor.Concurrency.ToResultSetConcurrency();

        // Read once here; every fetch and edit below reuses this same instance, so per-column
        // changes made through SetColumnName or AddColumnFilter persist for the life of the result
        // set.
        _metadata = _cursor.GetMetadata();

        parent.OnResultSetCreated();
        // The close notice is tied to the lifetime rather than to Close, so the parent hears about
        // it whenever the lifetime is terminated.
        lifetimeDefinition.Lifetime.OnTermination(parent.OnResultSetClosed);
    }

    public JdbcResultSetType Type { get; }
    public int UnderlyingCursorType => (int) _cursor.Type;
    public JdbcResultSetConcurrency Concurrency { get; }
    public JdbcResultSetHoldability Holdability { get; }
    public FetchDirection FetchDirection { get; set; }
    public int RowsCount => _cursor.RowsCount;
    public int ColumnsCount => _metadata.Count;
    /// <summary>
    /// Passed as the batch size on each fetch call, so a change takes effect from the next fetch.
    /// </summary>
    public int FetchSize { get; set; }
    public IReadOnlyCollection<IJdbcResultSetColumnMetadata> ColumnsMetadata => _metadata;

    public void Next(IRowsReceiver rowsReceiver, CancellationToken cancellationToken)
    {
        _cursor.Next(rowsReceiver, FetchSize, _metadata, cancellationToken);
    }

    public void Previous(IRowsReceiver rowsReceiver, CancellationToken cancellationToken)
    {
        _cursor.Previous(rowsReceiver, FetchSize, _metadata, cancellationToken);
    }

    public void First(IRowsReceiver rowsReceiver, CancellationToken cancellationToken)
    {
        _cursor.First(rowsReceiver, FetchSize, _metadata, cancellationToken);
    }

    public void Last(IRowsReceiver rowsReceiver, CancellationToken cancellationToken)
    {
        _cursor.Last(rowsReceiver, FetchSize, _metadata, cancellationToken);
    }

    public void Relative(IRowsReceiver rowsReceiver, int rows, CancellationToken cancellationToken)
    {
        _cursor.Relative(rowsReceiver, rows, FetchSize, _metadata, cancellationToken);
    }

    public void Absolute(IRowsReceiver rowsReceiver, int position, CancellationToken cancellationToken)
    {
        _cursor.Absolute(rowsReceiver, position, FetchSize, _metadata, cancellationToken);
    }

    /// <summary>
    /// Only moves the cursor; with no receiver, no rows are delivered.
    /// </summary>
    public void BeforeFirst()
    {
        _cursor.BeforeFirst(_metadata);
    }

    public void AfterLast()
    {
        _cursor.AfterLast(_metadata);
    }

    public void SetColumnName(int index, string name)
    {
        // ElementAt walks the metadata collection, so index is zero-based and an index outside
        // 0..Count-1 throws from ElementAt.
        _metadata.ElementAt(index).ColumnLabel = name;
    }

    public void AddColumnFilter(int index, IColumnValueFilter filter)
    {
        _metadata.ElementAt(index).AddFilter(filter);
    }

    public void InsertRow(RdInsertRowRequest request)
    {
        _cursor.InsertRow(request.Columns, _metadata);
    }

    /// <summary>
    /// The row is addressed by its position within the current batch, not by an absolute row
    /// number; DeleteRow does the same.
    /// </summary>
    public void UpdateRow(RdUpdateRowRequest request)
    {
        _cursor.UpdateRow(request.PositionInBatch, request.Columns, _metadata);
    }

    public void DeleteRow(RdDeleteRowRequest request)
    {
        _cursor.DeleteRow(request.PositionInBatch, _metadata);
    }

    public void Refresh(IRowsReceiver rowsReceiver, CancellationToken cancellationToken)
    {
        _cursor.Refresh(rowsReceiver, _metadata, cancellationToken);
    }

    public void Close()
    {
        // Termination runs the registered callbacks, including parent.OnResultSetClosed from the
        // constructor.
        _lifetimeDefinition.Terminate();
    }

    /// <summary>
    /// Uses the current FetchSize and no cancellation. StatementParamsRetriever treats an empty
    /// returned collection as the end of the results.
    /// </summary>
    internal IReadOnlyCollection<SqlServerResultSetRow> Next()
    {
        var rows = new List<RdGetResultSetRow>();

        Next(new ListRowReceiver(rows), CancellationToken.None);

        return RdResultSetRowTranslator.ToSqlServerRows(rows, _metadata);
    }
}
