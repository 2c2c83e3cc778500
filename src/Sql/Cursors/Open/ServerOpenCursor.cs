/*
 * Drives a server-side cursor that is identified by an integer handle. Every fetch sends a cursor
 * fetch command built from a fetch type, position and row count, then converts the returned rows
 * into receiver entries. Delete, update and insert send a cursor command with an operation type
 * and a position within the batch. The initial reader supplies the metadata and NextResult, and
 * Close releases the server handle once.
 */
using JdbcDriver.Backend.Contracts.Interfaces;
using SqlServerDriver.Backend.Enums;
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Metadata;
using SqlServerDriver.Backend.Sql.Commands;
using SqlServerDriver.Backend.Sql.SqlReader;
using SqlServerDriver.Backend.Sql.SqlReader.Statements;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.ResultSets;

namespace SqlServerDriver.Backend.Sql.Cursors.Open;

internal class ServerOpenCursor : OpenCursor
{
    public delegate ServerOpenCursor Factory(
        StatementsReader initialDataReader,
        int cursorHandle,
        CursorType cursorType,
        CursorConcurrency cursorConcurrency,
        int rowsCount
    );

    private readonly StatementsReader _initialDataReader;
    private readonly int _handle;

    /// <summary>
    /// Set only after the close command succeeds, so a close that fails can be tried again, and
    /// later calls after a success do nothing.
    /// </summary>
    private bool _isClosed;

    public ServerOpenCursor(
        SqlServerConnection connection,
        StatementsReader initialDataReader,
        IJdbcEntitiesFactory jdbcEntitiesFactory,
        int cursorHandle,
        CursorType cursorType,
        CursorConcurrency cursorConcurrency,
        int rowsCount
    ) : base(connection, jdbcEntitiesFactory, cursorType, cursorConcurrency, rowsCount)
    {
        _initialDataReader = initialDataReader;
        _handle = cursorHandle;
    }

    public override IExecutedStatement? NextResult()
    {
        return _initialDataReader.MoveNext() ? _initialDataReader.CurrentStatement : null;
    }

    public override void Close()
    {
        if (_isClosed)
        {
            return;
        }

        using var command = Connection.CreateSpCursorCloseCommand();
        command.UseCursorHandle(_handle);
        command.Execute();
        _isClosed = true;
    }

    public override void DeleteRow(int positionInBatch, ResultSetRowMetadata metadata)
    {
        using var command = Connection.CreateSpCursorCommand();
        command.UseCursorHandle(_handle);
        command.UseOperationType(CursorOperationType.Delete);
        command.UseRowPosition(positionInBatch);
        command.Execute();
    }

    public override void UpdateRow(int positionInBatch, IEnumerable<JdbcDriver.Backend.Contracts.Models.RdSetResultSetColumn> columnsToUpdate,
        ResultSetRowMetadata metadata)
    {
        // Column values are turned into SqlParameters using the metadata, before the command is
        // built.
        Microsoft.Data.SqlClient.SqlParameter[] parameters = Cursors.Utils.CursorUtils.ToSqlParameters(columnsToUpdate, metadata);
        using var command = Connection.CreateSpCursorCommand();
        command.UseCursorHandle(_handle);
        command.UseOperationType(CursorOperationType.Update);
        command.UseRowPosition(positionInBatch);
        command.UseParametersForStatement(parameters);
        command.Execute();
    }

    public override void InsertRow(IReadOnlyCollection<JdbcDriver.Backend.Contracts.Models.RdSetResultSetColumn> columnsToInsert,
        ResultSetRowMetadata metadata)
    {
        Microsoft.Data.SqlClient.SqlParameter[] parameters;
        // With no columns given, a single varchar parameter is sent instead. It holds an INSERT
        // ... DEFAULT VALUES statement for the escaped table name, so a row made only of defaults
        // can still be inserted.
        if (columnsToInsert.Count > 0)
        {
            parameters = Cursors.Utils.CursorUtils.ToSqlParameters(columnsToInsert, metadata);
        }
        else
        {
            var param = new Microsoft.Data.SqlClient.SqlParameter
            {
                SqlDbType = System.Data.SqlDbType.VarChar,
                Direction = System.Data.ParameterDirection.Input,
                Value = "INSERT INTO " + metadata.GetEscapedTableName() + " DEFAULT VALUES"
            };

            parameters = new[] {param};
        }

        using var command = Connection.CreateSpCursorCommand();
        command.UseCursorHandle(_handle);
        command.UseOperationType(CursorOperationType.Insert);
        // Insert does not target a fetched row, so the position is always 0.
        command.UseRowPosition(0);
        command.UseParametersForStatement(parameters);
        command.Execute();
    }

    public override void Refresh(IRowsReceiver rowsReceiver, ResultSetRowMetadata metadata,
        CancellationToken cancellationToken)
    {
        // Position and row count are both 0; the fetch type alone selects the refresh.
        DoFetch(rowsReceiver, SqlServerFetchType.Refresh, 0, 0, metadata, cancellationToken);
    }

    public override void Absolute(IRowsReceiver rowsReceiver, int rowPosition, int numberOfRowsToFetch,
        ResultSetRowMetadata metadata, CancellationToken cancellationToken)
    {
        DoFetch(rowsReceiver, SqlServerFetchType.AbsoluteRowIndex, rowPosition, numberOfRowsToFetch, metadata,
            cancellationToken);
    }

    public override void First(IRowsReceiver rowsReceiver, int numberOfRowsToFetch,
        ResultSetRowMetadata metadata, CancellationToken cancellationToken)
    {
        DoFetch(rowsReceiver, SqlServerFetchType.FirstRow, 0, numberOfRowsToFetch, metadata,
            cancellationToken);
    }

    public override void Last(IRowsReceiver rowsReceiver, int numberOfRowsToFetch,
        ResultSetRowMetadata metadata, CancellationToken cancellationToken)
    {
        DoFetch(rowsReceiver, SqlServerFetchType.LastRow, 0, numberOfRowsToFetch,
            metadata, cancellationToken);
    }

    public override void Next(IRowsReceiver rowsReceiver, int numberOfRowsToFetch,
        ResultSetRowMetadata metadata, CancellationToken cancellationToken)
    {
        DoFetch(rowsReceiver, SqlServerFetchType.NextRow, 0, numberOfRowsToFetch, metadata, cancellationToken);
    }

    public override void Previous(IRowsReceiver rowsReceiver, int numberOfRowsToFetch,
        ResultSetRowMetadata metadata, CancellationToken cancellationToken)
    {
        // Uses PreviousNoAdjust rather than a plain previous-row fetch type.
        DoFetch(rowsReceiver, SqlServerFetchType.PreviousNoAdjust, 0, numberOfRowsToFetch, metadata,
            cancellationToken);
    }

    public override void Relative(IRowsReceiver rowsReceiver, int rowPosition, int numberOfRowsToFetch,
        ResultSetRowMetadata metadata, CancellationToken cancellationToken)
    {
        DoFetch(rowsReceiver, SqlServerFetchType.RelativeRowIndex, rowPosition, numberOfRowsToFetch, metadata,
            cancellationToken);
    }

    public override void BeforeFirst(ResultSetRowMetadata metadata)
    {
        // A fetch of zero rows with no receiver only moves the server position to FirstRow. Any
        // rows returned are read and thrown away, and it cannot be cancelled.
        DoFetch(null, SqlServerFetchType.FirstRow, 0, 0, metadata, CancellationToken.None);
    }

    public override void AfterLast(ResultSetRowMetadata metadata)
    {
        DoFetch(null, SqlServerFetchType.LastRow, 0, 0, metadata, CancellationToken.None);
    }

    public override ResultSetRowMetadata GetMetadata()
    {
        // Metadata always comes from the initial reader's result set, not from any fetch result.
        return new ServerResultSetRowMetadata(_initialDataReader.GetResultSetOrThrow().Schema);
    }

    /// <summary>
    /// The fetch reader is disposed when the method returns. The server limits the rows through
    /// rowsNumber; there is no local count. When the reader yields no statement, no rows are added,
    /// but Done is still called on the receiver.
    /// </summary>
    private void DoFetch(IRowsReceiver? rowsReceiver, SqlServerFetchType fetchType, int rowPosition,
        int rowsNumber, ResultSetRowMetadata metadata, CancellationToken cancellationToken)
    {
        using SpCursorFetchCommand command = Connection.CreateSpCursorFetchCommand();
        command.UseCursorHandle(_handle);
        command.UseFetchType(fetchType);
        command.UseRowPosition(rowPosition);
        command.UseRowsNumber(rowsNumber);
        using StatementsReader reader = command.Execute();


        if (reader.MoveNext())
        {
            IResultSet resultSet = reader.GetResultSetOrThrow();
            // Read runs before the cancellation check, so the row read at the moment cancellation
            // is seen is consumed but not added.
            while (resultSet.Read() && !cancellationToken.IsCancellationRequested)
            {
                rowsReceiver?.Add(LoadCurrentRow(resultSet, metadata));
            }
        }

        rowsReceiver?.Done();
    }

    /// <summary>
    /// Reads each column at metadata[i].PositionInRow, so the fetch result may order its columns
    /// differently from the metadata. After the data columns, it reads one more int at ordinal
    /// Count; with 3 metadata columns, that is ordinal 3. A value of 2 marks the row NotModified;
    /// any other value leaves it InsertedOrOriginal.
    /// </summary>
    private JdbcDriver.Backend.Contracts.Models.RdGetResultSetRow LoadCurrentRow(IValueReader reader, ResultSetRowMetadata metadata)
    {
        object[] data = new object[metadata.Count];
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = reader.GetValue(metadata[i].PositionInRow);
        }

        JdbcDriver.Backend.Contracts.Models.RdResultSetRowStatus status = JdbcDriver.Backend.Contracts.Models.RdResultSetRowStatus.InsertedOrOriginal;
        int rowStat = reader.GetValue<int>(metadata.Count);
        if (rowStat == 2)
        {
            status = JdbcDriver.Backend.Contracts.Models.RdResultSetRowStatus.NotModified;
        }

        return JdbcEntitiesFactory.CreateResultSetRow(data, metadata, status);
    }
}
