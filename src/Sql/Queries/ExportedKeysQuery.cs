/*
 * Finds the foreign keys that point at a given parent table. It fills only the primary-key side of
 * the shared sp_fkeys statement (parameters 0–2: table, schema, catalog) and sets the foreign-key
 * side to null.
 */
using System.Data;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class ExportedKeysQuery : ForeignKeysQuery
{
    public ExportedKeysQuery(SqlServerConnection connection)
        : base(connection, 2)
    {
        // Null foreign-table arguments leave sp_fkeys unfiltered on that side.
        Statement.GetParameter(3).SetValue(null, (int)SqlDbType.NVarChar);
        Statement.GetParameter(4).SetValue(null, (int)SqlDbType.NVarChar);
        Statement.GetParameter(5).SetValue(null, (int)SqlDbType.NVarChar);
    }

    public ExportedKeysQuery WithParentTableName(string parentTableName)
    {
        Statement.GetParameter(0).SetValue(parentTableName, (int)SqlDbType.NVarChar);
        return this;
    }

    public ExportedKeysQuery WithParentSchemaName(string parentSchemaName)
    {
        Statement.GetParameter(1).SetValue(parentSchemaName, (int)SqlDbType.NVarChar);
        return this;
    }

    public ExportedKeysQuery WithParentCatalogName(string parentCatalogName)
    {
        Statement.GetParameter(2).SetValue(parentCatalogName, (int)SqlDbType.NVarChar);
        return this;
    }
}
