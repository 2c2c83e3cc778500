/*
 * One state of a statements reader: whether it is closed, its current outcome, advancing, closing,
 * and draining into ExecutedStatementsStorage.
 */
using SqlServerDriver.Backend.Sql.SqlReader.Models;
using SqlServerDriver.Backend.Sql.SqlReader.Statements;

namespace SqlServerDriver.Backend.Sql.SqlReader.States;

internal interface IReaderState
{
    bool IsClosed { get; }

    IExecutedStatement? CurrentStatement { get; }

    ExecutedStatementsStorage Drain();

    bool MoveNext();

    void Close();
}
