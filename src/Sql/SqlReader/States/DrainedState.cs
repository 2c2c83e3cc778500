/*
 * Reader state over a storage of statements that have already been executed. Drain hands back that
 * same storage, MoveNext and CurrentStatement delegate to it, and Close only sets the flag that
 * IsClosed reports.
 */
using SqlServerDriver.Backend.Sql.SqlReader.Models;
using SqlServerDriver.Backend.Sql.SqlReader.Statements;

namespace SqlServerDriver.Backend.Sql.SqlReader.States
{
  /// <inheritdoc />
  internal class DrainedState : IReaderState
  {
    public DrainedState(ExecutedStatementsStorage executedStatements) =>
      _executedStatements = executedStatements;

    public bool IsClosed => _isClosed;

    /// <summary>
    /// Returns the held storage object itself, so every call yields the same instance.
    /// </summary>
    public ExecutedStatementsStorage Drain() => _executedStatements;
    public IExecutedStatement CurrentStatement => _executedStatements.GetCurrentStatement();


    public bool MoveNext() => _executedStatements.MoveNext();

    public void Close() => _isClosed = true;

    private readonly ExecutedStatementsStorage _executedStatements;
    private bool _isClosed;
  }
}
