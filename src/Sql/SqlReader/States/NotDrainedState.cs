using System;
using System.Data;
using System.Data.Common;
using JdbcDriver.Backend.Contracts.Models;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Sql.SqlReader.Models;
using SqlServerDriver.Backend.Sql.SqlReader.Statements;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.Errors;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.InfoMessages;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.ResultSets;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.UpdateCounts;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.SqlReader.States
{
  internal class NotDrainedState : IReaderState
  {
    private readonly ExecutedStatementsStorage _executedStatements = new();
    private readonly SqlConnectionEventListener _connectionListener;
    private readonly SqlCommand _sqlCommand;
    private readonly IValueGetterProvider _valueGetterProvider;
    private readonly SqlDataReader _reader;
    private bool _firstResultSetProcessed;

    public NotDrainedState(SqlCommand sqlCommand, IValueGetterProvider valueGetterProvider)
    {
      _sqlCommand = sqlCommand;
      _valueGetterProvider = valueGetterProvider;
      // Both handlers are attached before ExecuteReader runs, so update counts and info messages
      // raised during execution reach the storage.
      sqlCommand.StatementCompleted += OnStatementCompleted;
      _connectionListener = new SqlConnectionEventListener(sqlCommand.Connection);
      _connectionListener.SubscribeOnInfo(OnInfoReceived);
      try
      {
        _reader = ExecuteCommand(sqlCommand);
      }
      catch
      {
        // The constructor is throwing, so Close will never run; the handlers are detached here or
        // the command and connection would keep calling into this object.
        _connectionListener.Dispose();
        sqlCommand.StatementCompleted -= OnStatementCompleted;
        throw;
      }
    }

    public bool IsClosed => _reader.IsClosed;
    public IExecutedStatement CurrentStatement => _executedStatements.GetCurrentStatement();

    public ExecutedStatementsStorage Drain()
    {
      using (_executedStatements.ExecuteAndRestorePosition())
      {
        do
        {
          // The do/while drains the current statement even when no further result follows it.
          if (CurrentStatement != null)
            DrainStatement(CurrentStatement);
        } while (MoveNext(true));
      }

      return _executedStatements;
    }

    public bool MoveNext() => MoveNext(false);

    public void Close()
    {
      _connectionListener.Dispose();
      _sqlCommand.StatementCompleted -= OnStatementCompleted;
      _reader.Close();
    }

    private bool MoveNext(bool isDraining)
    {
      var currentStatement = _executedStatements.GetCurrentStatement();
      if (currentStatement != null && !isDraining && currentStatement is ResultSet resultSet)
        resultSet.ReadAndSwallow();
      // Statements the event handlers queued are handed out first, before the reader is asked for
      // another result.
      if (_executedStatements.MoveNext())
        return true;
      // A failure comes back as a value, so the error takes its place in the sequence instead of
      // escaping from MoveNext.
      var oneOf = DoNextResult();
      if (oneOf.IsSuccess)
      {
        // Only a result with columns becomes a ResultSet; otherwise nothing is added here and only
        // what the handlers queued can follow.
        if (oneOf.GetValue())
        {
          var nextResultSet = ResultSet.Create(_reader, _valueGetterProvider);
          _executedStatements.Add(nextResultSet);
        }
      }
      else
      {
        _executedStatements.Add(new ErrorStatement(oneOf.GetFailure()));
      }

      // False only when the reader has no more results and nothing new was queued.
      return _executedStatements.MoveNext();
    }

    private SqlDataReader ExecuteCommand(SqlCommand command)
    {
      // This listener lives only as long as ExecuteReader: errors raised there become
      // ErrorStatements, and later failures are caught in DoNextResult.
      using (new UserErrorsSuppressorCookie(command.Connection))
      using (var sqlConnectionEventListener = new SqlConnectionEventListener(command.Connection))
      {
        sqlConnectionEventListener.SubscribeOnErrors(exception =>
          _executedStatements.Add(new ErrorStatement(exception)));
        return command.ExecuteReader();
      }
    }

    private void OnStatementCompleted(object sender, StatementCompletedEventArgs e)
    {
      // The completion is recorded as an UpdateCount of e.RecordCount rows only while
      // HasReceivedColumnMetadata is false.
      if (!_sqlCommand.Connection.HasReceivedColumnMetadata())
        _executedStatements.Add(new UpdateCount(e.RecordCount));
    }

    private void OnInfoReceived(SqlError message) => _executedStatements.Add(new InformationStatement(message));

    private static void DrainStatement(IExecutedStatement currentStatement)
    {
      if (currentStatement is ICanBeDrained canBeDrained)
        canBeDrained.Drain();
    }

    private OneOf<bool, Exception> DoNextResult()
    {
      try
      {
        // ExecuteReader already stands on the first result, so the first call inspects it instead
        // of calling NextResult, which would pass over it. A count of zero columns means that
        // result has no rows.
        if (!_firstResultSetProcessed)
        {
          _firstResultSetProcessed = true;
          return _reader.GetColumnSchema().Count != 0;
        }

        return _reader.NextResult();
      }
      catch (Exception e)
      {
        return e;
      }
    }
  }
}
