using System.Data.Common;

namespace SqlServerDriver.Backend.Jdbc.ResultSets.Row.Metadata;

internal class ClientResultSetRowMetadata : ResultSetRowMetadata
{
    public ClientResultSetRowMetadata(IEnumerable<DbColumn> DbColumns) : base(DbColumns, ShouldAcceptColumn)
    {
    }

    private static bool ShouldAcceptColumn(DbColumn dbColumn)
    {
        return true;
    }
}
