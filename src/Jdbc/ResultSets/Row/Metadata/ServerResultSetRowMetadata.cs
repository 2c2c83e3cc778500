using System.Data.Common;

namespace SqlServerDriver.Backend.Jdbc.ResultSets.Row.Metadata;

/// <summary>
/// Describes an actual table row or query row, hiding the ROWSTAT column
/// </summary>
internal class ServerResultSetRowMetadata : ResultSetRowMetadata
{
    public ServerResultSetRowMetadata(IEnumerable<DbColumn> dbColumns)
        : base(dbColumns, ShouldAcceptColumn)
    {
    }

    /// <summary>
    /// Exact, case-sensitive match. ROWSTAT still takes a position, so later columns keep their raw
    /// ordinals.
    /// </summary>
    private static bool ShouldAcceptColumn(DbColumn dbColumn) => dbColumn.ColumnName != "ROWSTAT";
}
