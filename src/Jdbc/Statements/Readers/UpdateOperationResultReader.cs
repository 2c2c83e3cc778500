/*
 * Reads the results of an update execution: like the execute reader it stops on update counts and
 * result sets, but it throws when a result set is the very first result produced.
 */
using SqlServerDriver.Backend.Exceptions.Utils;
using SqlServerDriver.Backend.Sql.Cursors.Open;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.Errors;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.InfoMessages;
using SqlServerDriver.Backend.Sql.SqlReader.Statements;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.ResultSets;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.UpdateCounts;

namespace SqlServerDriver.Backend.Jdbc.Statements.Readers;

internal class UpdateOperationResultReader : StatementExecutionResultReader
{
    private IExecutedStatement? _currentStatement;

    public UpdateOperationResultReader(OpenCursor cursor) : base(cursor)
    {
    }

    public override OpenCursor GetCursor()
    {
        return CurrentCursor;
    }

    /// <summary>
    /// Gives -1 when the current result is not an update count.
    /// </summary>
    public override int GetUpdateCount()
    {
        return _currentStatement is IUpdateCount updateCount
            ? updateCount.RowsAffected
            : -1;
    }

    public override bool IsResultSet()
    {
        return _currentStatement is IResultSet;
    }

    private IExecutedStatement? NextResult()
    {
        return CurrentCursor.NextResult();
    }

    public override bool MoveNext()
    {
        do
        {
            // previousStatement is null only on the first step of a fresh reader or after the
            // cursor ran out, so a result set that follows an info message or a count is accepted.
            var previousStatement = _currentStatement;
            _currentStatement = NextResult();
            if (previousStatement is null && _currentStatement is IResultSet)
                throw ExpectedExceptionFactory.ResultSetReceived("Update");

            switch (_currentStatement)
            {
                case IErrorStatement errorStatement:
                    throw errorStatement.Error;
                case IInformationStatement informationStatement:
                    InfoMessageReceived(informationStatement.Message);
                    break;
                case IUpdateCount or IResultSet:
                    return true;
            }
        } while (_currentStatement is not null);

        return false;
    }
}
