/*
 * Holds the ordered list of visible column metadata for a result-set row. The constructor walks
 * every DbColumn and wraps only those that the subclass predicate accepts. Each wrapped column
 * keeps its position among all columns, hidden ones included. Count, the indexer and enumeration
 * all work on the visible list only. GetColumnIndex searches that same list, and
 * GetEscapedTableName reads the base names of its first entry.
 */
using System.Collections;
using System.Data.Common;
using System.Text;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Columns;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Jdbc.ResultSets.Row.Metadata;

internal abstract class ResultSetRowMetadata : IReadOnlyList<SqlServerResultSetColumnMetadata>
{
    private readonly IReadOnlyList<SqlServerResultSetColumnMetadata> _visibleColumns;

    protected ResultSetRowMetadata(IEnumerable<DbColumn> dbColumns, Func<DbColumn, bool> shouldAcceptColumnFunc)
    {
        List<SqlServerResultSetColumnMetadata> visibleColumns = new();
        int position = 0;
        foreach (DbColumn dbColumn in dbColumns)
        {
            if (shouldAcceptColumnFunc(dbColumn))
            {
                visibleColumns.Add(new SqlServerResultSetColumnMetadata(position, dbColumn));
            }

            // Position also advances for rejected columns. For columns A, ROWSTAT, B with ROWSTAT
            // hidden, B gets PositionInRow 2 but list index 1.
            position++;
        }

        _visibleColumns = visibleColumns;
    }

    /// <summary>
    /// Returns the index within the visible list, not PositionInRow. The first column whose name or
    /// label equals the argument wins, using an ordinal, case-sensitive match, and -1 means no
    /// match.
    /// </summary>
    public int GetColumnIndex(string name)
    {
        for (int i = 0; i < _visibleColumns.Count; i++)
        {
            SqlServerResultSetColumnMetadata columnMetadata = _visibleColumns.ElementAt(i);
            if (columnMetadata.ColumnName == name || columnMetadata.ColumnLabel == name)
            {
                return i;
            }
        }

        return -1;
    }

    public string GetEscapedTableName()
    {
        StringBuilder sb = new();

        // The table name comes from the first visible column, and ElementAt throws if no column is
        // visible. Empty parts are skipped, so database "db", owner "dbo" and table "t" give the
        // escaped form of db.dbo.t.
        SqlServerResultSetColumnMetadata columnMetadata = _visibleColumns.ElementAt(0);
        if (!string.IsNullOrEmpty(columnMetadata.DatabaseName))
        {
            sb.Append(SqlStringUtils.EscapeSqlId(columnMetadata.DatabaseName)).Append('.');
        }

        if (!string.IsNullOrEmpty(columnMetadata.OwnerName))
        {
            sb.Append(SqlStringUtils.EscapeSqlId(columnMetadata.OwnerName)).Append('.');
        }

        if (!string.IsNullOrEmpty(columnMetadata.TableName))
        {
            sb.Append(SqlStringUtils.EscapeSqlId(columnMetadata.TableName));
        }

        return sb.ToString();
    }

    public IEnumerator<SqlServerResultSetColumnMetadata> GetEnumerator() => _visibleColumns.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public int Count => _visibleColumns.Count;

    public SqlServerResultSetColumnMetadata this[int index] => _visibleColumns[index];
}
