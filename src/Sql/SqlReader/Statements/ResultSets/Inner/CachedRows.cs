/*
 * Copies every remaining row of a live result set into memory at construction, then replays them
 * with its own cursor. The cursor starts at -1 when the source had not been read. It starts at 0
 * when the source was already on a row, which becomes the first cached row, so replay continues
 * exactly where the live set stopped.
 */
using System;
using System.Collections.Generic;
using SqlServerDriver.Backend.Exceptions.Utils;
using SqlServerDriver.Backend.Sql.SqlReader.Models;
using CachedRow = SqlServerDriver.Backend.Sql.SqlReader.Models.CachedRow;

namespace SqlServerDriver.Backend.Sql.SqlReader.Statements.ResultSets.Inner
{
  internal class CachedRows
  {
    private readonly List<CachedRow> _rows = new();
    private int _position;

    public CachedRows(AliveResultSet resultSet)
    {
      _position = resultSet.State == ResultSetState.HasNotReadYet ? -1 : 0;
      ReadAllRows(resultSet);
    }

    public CachedRow GetCurrentRow()
    {
      // This also throws when nothing was cached: a source with no more rows leaves the list empty
      // and the cursor at 0.
      if (_position == -1 || _position >= _rows.Count)
        throw ExpectedExceptionFactory.NoCurrentRow();
      return _rows[_position];
    }

    public bool Next()
    {
      // At the end the cursor stays on the last row, so GetCurrentRow still returns that row.
      if (_position + 1 >= _rows.Count)
        return false;
      _position++;
      return true;
    }

    private void ReadAllRows(AliveResultSet resultSet)
    {
      switch (resultSet.State)
      {
        case ResultSetState.NoMoreRows:
          return;
        case ResultSetState.HasNotReadYet:
          // A read failure here is stored as a faulted row after the rows already read; in the
          // Reading case below, a failure propagates out of the constructor instead.
          try
          {
            while (resultSet.Read())
              _rows.Add(GetRow(resultSet));
            break;
          }
          catch (Exception e)
          {
            _rows.Add(CachedRow.Faulted(e));
            break;
          }
        case ResultSetState.Reading:
          _rows.Add(GetRow(resultSet));
          while (resultSet.Read())
            _rows.Add(GetRow(resultSet));
          break;
        default:
          throw new ArgumentOutOfRangeException($"Unknown {nameof(AliveResultSet)} state: {resultSet.State}");
      }
    }

    private static CachedRow GetRow(AliveResultSet resultSet)
    {
      var columns = new List<object>();
      for (var i = 0; i < resultSet.Schema.Count; i++)
      {
        var value = resultSet.GetValue(i);
        columns.Add(value);
      }

      return CachedRow.Faultless(columns);
    }
  }
}
