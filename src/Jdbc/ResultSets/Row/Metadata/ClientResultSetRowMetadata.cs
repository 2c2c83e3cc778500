/*
 * Row metadata whose column predicate returns true for every column, so the base class receives
 * each column it is given.
 */
using System.Data.Common;

namespace SqlServerDriver.Backend.Jdbc.ResultSets.Row.Metadata;

internal class ClientResultSetRowMetadata : ResultSetRowMetadata
{
    public ClientResultSetRowMetadata(IEnumerable<DbColumn> dbColumns) : base(dbColumns, ShouldAcceptColumn)
    {
    }

    private static bool ShouldAcceptColumn(DbColumn dbColumn)
    {
        return true;
    }
}
