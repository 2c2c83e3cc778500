/*
 * One buffered row: either the column values that were read, or the exception that stopped
 * reading, with an empty column list. IsFaulted tests only Error, so Faulted(null) counts as
 * faultless.
 */
using System;
using System.Collections.Generic;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.SqlReader.Models
{
  internal class CachedRow
  {
    private CachedRow(ICollection<object> columns) => Columns = columns;

    private CachedRow(Exception exception)
    {
      Error = exception;
      Columns = Array.Empty<object>();
    }

    public static CachedRow Faultless(ICollection<object> columns) => new(columns);
    public static CachedRow Faulted(Exception exception) => new(exception);
    public ICollection<object> Columns { get; }
    public Exception Error { get; }
    public bool IsFaulted => Error != null;
  }
}
