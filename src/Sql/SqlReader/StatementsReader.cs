/*
 * Exposes a SqlCommand's executed statements through a swappable state object that moves from
 * not-drained to drained to closed. Drain collects the remaining statements from the current
 * state, and a not-drained state is then closed and replaced by a drained state holding them.
 * Close and Dispose always end in the closed state, even when closing throws. CloseSilently logs
 * the failure instead of throwing it. Once closed, Drain, MoveNext and statement access throw.
 */
using System;
using JetBrains.Diagnostics;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Exceptions;
using SqlServerDriver.Backend.Sql.SqlReader.Statements;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.ResultSets;
using SqlServerDriver.Backend.Sql.SqlReader.States;

namespace SqlServerDriver.Backend.Sql.SqlReader
{
  /// <remarks>
  /// <para>
  /// In SQL Server Multiple Active Result Sets (MARS) enables multiple ResultSets (a.k.a. SqlDataReader)
  /// to be active using the same connection via SqlCommand.
  /// </para>
  /// </remarks>
  /// <see href="https://docs.microsoft.com/en-us/sql/relational-databases/native-client/features/using-multiple-active-result-sets-mars#out-of-bounds-errors">MARS documentation</see>
  /// <see href="https://stackoverflow.com/a/8723673">Close DataReader without loop through</see>
  internal class StatementsReader : IDisposable
  {
    private IReaderState _currentState;
    private readonly ILog _logger = Log.GetLog<StatementsReader>();

    public StatementsReader(SqlCommand sqlCommand, IValueGetterProvider valueGetterProvider) =>
      _currentState = new NotDrainedState(sqlCommand, valueGetterProvider);

    public bool IsClosed => _currentState.IsClosed;

    public void Drain()
    {
      // Draining must come before closing so the statements are read while the reader is still
      // open; a drained state is kept as is, and a closed state throws here.
      var executedStatements = _currentState.Drain();

      if (_currentState is NotDrainedState)
      {
        _currentState.Close();
        _currentState = new DrainedState(executedStatements);
      }
    }

    public IExecutedStatement CurrentStatement => _currentState.CurrentStatement;

    public IResultSet GetResultSetOrThrow()
    {
      var resultSet = CurrentStatement as IResultSet;

      // A null current statement also lands here, passing a null type to the exception.
      if (resultSet is null)
        throw UnexpectedStatementException.For(typeof(IResultSet), CurrentStatement?.GetType());

      return resultSet;
    }

    public bool MoveNext() => _currentState.MoveNext();

    public void Close()
    {
      if (_currentState is ClosedState)
        return;

      try
      {
        _currentState.Close();
      }
      finally
      {
        // The finally block moves to the closed state even when closing fails, while the failure
        // still propagates.
        _currentState = new ClosedState();
      }
    }

    public void CloseSilently()
    {
      try
      {
        // No early return is needed here, because closing an already closed state does nothing.
        _currentState.Close();
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Error during data reader closing");
      }
      finally
      {
        _currentState = new ClosedState();
      }
    }

    public void Dispose() => Close();
  }
}
