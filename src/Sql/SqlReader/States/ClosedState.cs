/*
 * Final reader state: reports closed, ignores repeated Close calls, and throws
 * InvalidOperationException when asked to drain, move or read the current statement.
 */
using System;
using SqlServerDriver.Backend.Sql.SqlReader.Models;
using SqlServerDriver.Backend.Sql.SqlReader.Statements;

namespace SqlServerDriver.Backend.Sql.SqlReader.States
{
  internal class ClosedState : IReaderState
  {
    public bool IsClosed => true;

    public ExecutedStatementsStorage Drain() => throw GetReaderClosedException();
    public IExecutedStatement CurrentStatement => throw GetReaderClosedException();

    public bool MoveNext() => throw GetReaderClosedException();

    public void Close()
    {
      //do nothing
    }

    /// <summary>
    /// A new exception is built for each failing call.
    /// </summary>
    private static Exception GetReaderClosedException() =>
      new InvalidOperationException("Can't perform requested operation since DrainableSqlDataReader is already closed");
  }
}
