/*
 * Wraps a reader from a query that has already run, as a forward-only, read-only cursor. Next
 * copies rows from the current result set into a receiver. NextResult moves on to the following
 * statement. Metadata comes from the current result set's schema. Every positioning, refresh and
 * row-change method throws NotSupportedException, so only Next, NextResult, GetMetadata and Close
 * do any work.
 */
using JdbcDriver.Backend.Contracts.Interfaces;
using SqlServerDriver.Backend.Enums;
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Metadata;
using SqlServerDriver.Backend.Sql.SqlReader;
using SqlServerDriver.Backend.Sql.SqlReader.Statements;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.ResultSets;

namespace SqlServerDriver.Backend.Sql.Cursors.Open;

internal class ClientOpenCursor : OpenCursor
{
    private readonly StatementsReader _dataReader;

    public delegate ClientOpenCursor Factory(StatementsReader reader);

    /// <summary>
    /// Passes ForwardOnly, Readonly and a row count of -1 to the base class; the rows are streamed,
    /// so the count is not filled in.
    /// </summary>
    public ClientOpenCursor(
        SqlServerConnection connection,
        StatementsReader reader,
        IJdbcEntitiesFactory jdbcEntitiesFactory
    ) : base(connection, jdbcEntitiesFactory, CursorType.ForwardOnly, CursorConcurrency.Readonly, -1)
    {
        _dataReader = reader;
    }

    public override void Next(
        IRowsReceiver rowsReceiver,
        int numberOfRowsToFetch,
        ResultSetRowMetadata metadata,
        CancellationToken cancellationToken
    )
    {
        IResultSet resultSet = _dataReader.GetResultSetOrThrow();
        // Stops at the first of three events: the requested count is used up, cancellation is
        // requested, or the reader runs out of rows. For example, a request for 10 rows with 3
        // left adds 3 rows. A count of 0 or less reads nothing.
        for (; numberOfRowsToFetch > 0 && !cancellationToken.IsCancellationRequested && resultSet.Read();
             numberOfRowsToFetch--)
        {
            rowsReceiver.Add(LoadCurrentRow(resultSet, metadata));
        }

        // Done is called whenever the loop ends without an exception, including after cancellation
        // or an empty read, so the receiver always learns that the batch is over.
        rowsReceiver.Done();
    }

    public override void Close()
    {
        _dataReader.CloseSilently();
    }

    public override ResultSetRowMetadata GetMetadata()
    {
        return new ClientResultSetRowMetadata(_dataReader.GetResultSetOrThrow().Schema);
    }

    public override void DeleteRow(int positionInBatch, ResultSetRowMetadata metadata)
    {
        throw new NotSupportedException("DeleteRow is not supported for Client-side cursors");
    }

    public override void UpdateRow(int positionInBatch, IEnumerable<JdbcDriver.Backend.Contracts.Models.RdSetResultSetColumn> columnsToUpdate,
        ResultSetRowMetadata metadata)
    {
        throw new NotSupportedException("UpdateRow is not supported for Client-side cursors");
    }

    public override void InsertRow(IReadOnlyCollection<JdbcDriver.Backend.Contracts.Models.RdSetResultSetColumn> columnsToInsert,
        ResultSetRowMetadata metadata)
    {
        throw new NotSupportedException("InsertRow is not supported for Client-side cursors");
    }

    public override void Refresh(
        IRowsReceiver rowsReceiver,
        ResultSetRowMetadata metadata,
        CancellationToken cancellationToken
    )
    {
        throw new NotSupportedException("Refresh is not supported for Client-side cursors");
    }

    public override void Absolute(
        IRowsReceiver rowsReceiver,
        int rowPosition,
        int numberOfRowsToFetch,
        ResultSetRowMetadata metadata,
        CancellationToken cancellationToken
    )
    {
        throw new NotSupportedException("Absolute is not supported for Client-side cursors");
    }

    public override void First(
        IRowsReceiver rowsReceiver,
        int numberOfRowsToFetch,
        ResultSetRowMetadata metadata,
        CancellationToken cancellationToken
    )
    {
        throw new NotSupportedException("First is not supported for Client-side cursors");
    }

    public override void Last(
        IRowsReceiver rowsReceiver,
        int numberOfRowsToFetch,
        ResultSetRowMetadata metadata,
        CancellationToken cancellationToken
    )
    {
        throw new NotSupportedException("Last is not supported for Client-side cursors");
    }

    public override void Previous(
        IRowsReceiver rowsReceiver,
        int numberOfRowsToFetch,
        ResultSetRowMetadata metadata,
        CancellationToken cancellationToken
    )
    {
        throw new NotSupportedException("Previous is not supported for Client-side cursors");
    }

    public override void Relative(
        IRowsReceiver rowsReceiver,
        int rowPosition,
        int numberOfRowsToFetch,
        ResultSetRowMetadata metadata,
        CancellationToken cancellationToken
    )
    {
        throw new NotSupportedException("Relative is not supported for Client-side cursors");
    }

    public override void BeforeFirst(ResultSetRowMetadata metadata)
    {
        throw new NotSupportedException("BeforeFirst is not supported for Client-side cursors");
    }

    public override void AfterLast(ResultSetRowMetadata metadata)
    {
        throw new NotSupportedException("AfterLast is not supported for Client-side cursors");
    }


    public override IExecutedStatement? NextResult()
    {
        // Returns null once the reader has no further statement, which ends the walk over a
        // multi-statement batch.
        return _dataReader.MoveNext() ? _dataReader.CurrentStatement : null;
    }

    private JdbcDriver.Backend.Contracts.Models.RdGetResultSetRow LoadCurrentRow(IValueReader reader, ResultSetRowMetadata metadata)
    {
        // Reads ordinals 0 to Count-1 in order, so the metadata columns must match the result
        // set's column order. Every row is given the InsertedOrOriginal status.
        object[] data = new object[metadata.Count];
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = reader.GetValue(i);
        }

        return JdbcEntitiesFactory.CreateResultSetRow(data, metadata, JdbcDriver.Backend.Contracts.Models.RdResultSetRowStatus.InsertedOrOriginal);
    }
}
