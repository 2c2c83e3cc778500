/*
 * Keeps a run's statements in order and walks them with a cursor that starts before the first one.
 * MoveNext advances while statements remain and otherwise marks the cursor as outside, keeping the
 * last index it read. ExecuteAndRestorePosition returns a disposable that puts the cursor back
 * where it was, so a caller can scan ahead inside a using block.
 */
using System;
using System.Collections.Generic;
using SqlServerDriver.Backend.Sql.SqlReader.Statements;

namespace SqlServerDriver.Backend.Sql.SqlReader.Models
{
  internal class ExecutedStatementsStorage
  {
    private readonly List<IExecutedStatement> _statements = new();
    private Position _position = Position.BeforeFirst();

    public void Add(IExecutedStatement statement) => _statements.Add(statement);

    /// <remarks>Could return <see langword="null"/> if the storage is empty or the position was beyond its end</remarks>
    public IExecutedStatement GetCurrentStatement() => !_position.IsOutside ? _statements[_position.Index] : null;

    /// <summary>
    /// Example with two statements: the cursor moves -1 → 0 → 1 with both calls returning true. The
    /// third call returns false and leaves Outside(1). If a statement is added afterwards, the next
    /// call resumes at index 2.
    /// </summary>
    public bool MoveNext()
    {
      if (_position.Index + 1 < _statements.Count)
      {
        _position = Position.Inside(_position.Index + 1);
        return true;
      }

      if (!_position.IsOutside)
        _position = Position.Outside(_position.Index);
      return false;
    }

    public IDisposable ExecuteAndRestorePosition() => new RestorePositionCookie(this);

    private readonly struct Position
    {
      public int Index { get; }
      public bool IsOutside { get; }

      private Position(int index, bool isOutside)
      {
        Index = index;
        IsOutside = isOutside;
      }

      public static Position BeforeFirst() => Outside(-1);
      public static Position Inside(int index) => new(index, isOutside: false);
      public static Position Outside(int lastReadIndex) => new(lastReadIndex, isOutside: true);
    }

    private readonly struct RestorePositionCookie : IDisposable
    {
      private readonly Position _initialPosition;
      private readonly ExecutedStatementsStorage _storage;

      public RestorePositionCookie(ExecutedStatementsStorage storage)
      {
        _storage = storage;
        _initialPosition = storage._position;
      }

      public void Dispose() => _storage._position = _initialPosition;
    }
  }
}
