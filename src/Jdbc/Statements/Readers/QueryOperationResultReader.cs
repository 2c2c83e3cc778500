/*
 * Reads the results of a query execution and exposes only result sets: update counts are dropped
 * inside NextResult, and GetUpdateCount always reports -1.
 */
using SqlServerDriver.Backend.Sql.Cursors.Open;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.Errors;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.InfoMessages;
using SqlServerDriver.Backend.Sql.SqlReader.Statements;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.ResultSets;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.UpdateCounts;

namespace SqlServerDriver.Backend.Jdbc.Statements.Readers;

internal class QueryOperationResultReader : StatementExecutionResultReader
{
    private IExecutedStatement? _currentStatement;

    public QueryOperationResultReader(OpenCursor cursor) : base(cursor)
    {
    }

    public override OpenCursor GetCursor()
    {
        return CurrentCursor;
    }

    public override int GetUpdateCount()
    {
        return -1;
    }

    public override bool IsResultSet()
    {
        return _currentStatement is IResultSet;
    }

    /// <summary>
    /// Skips any run of update counts, e.g. count, count, result set returns the result set; an
    /// error or info message stops the skipping so MoveNext can handle it.
    /// </summary>
    private IExecutedStatement? NextResult()
    {
        IExecutedStatement? nextResult;
        do
        {
            nextResult = CurrentCursor.NextResult();
        } while (nextResult is IUpdateCount);

        return nextResult;
    }

    /// <summary>
    /// Returns true only on a result set and false once the cursor is exhausted; info messages are
    /// forwarded and errors thrown along the way.
    /// </summary>
    public override bool MoveNext()
    {
        do
        {
            _currentStatement = NextResult();
            switch (_currentStatement)
            {
                case IErrorStatement errorStatement:
                    throw errorStatement.Error;
                case IInformationStatement informationStatement:
                    InfoMessageReceived(informationStatement.Message);
                    break;
                case IResultSet:
                    return true;
            }
        } while (_currentStatement is not null);

        return false;
    }
}
