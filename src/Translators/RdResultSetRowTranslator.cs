/*
 * Extension that wraps each incoming contract row in a SqlServerResultSetRow, all sharing one
 * metadata object, and returns them as an array.
 */
using System.Collections.Generic;
using System.Linq;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Metadata;

namespace SqlServerDriver.Backend.Translators
{
  internal static class RdResultSetRowTranslator
  {
    /// <summary>
    /// ToArray runs the projection once, so later reads reuse the built rows. An empty input gives
    /// an empty array.
    /// </summary>
    public static IReadOnlyCollection<SqlServerResultSetRow> ToSqlServerRows(this IEnumerable<RdGetResultSetRow> rdRows, ResultSetRowMetadata metadata) =>
      rdRows.Select(x => new SqlServerResultSetRow(x, metadata)).ToArray();
  }
}
