/*
 * Finds the foreign keys that a given table declares. It fills the foreign-key side of the shared
 * sp_fkeys statement (parameters 3–5: table, schema, catalog) and sets the primary-key side to
 * null.
 */
using System.Data;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class ImportedKeysQuery : ForeignKeysQuery
{
    /// <summary>
    /// Position 5 holds the foreign catalog, the value the catalog handler reads.
    /// </summary>
    public ImportedKeysQuery(SqlServerConnection connection)
        : base(connection, 5)
    {
        // Null primary-table arguments leave sp_fkeys unrestricted on that side.
        Statement.GetParameter(0).SetValue(null, (int)SqlDbType.NVarChar);
        Statement.GetParameter(1).SetValue(null, (int)SqlDbType.NVarChar);
        Statement.GetParameter(2).SetValue(null, (int)SqlDbType.NVarChar);
    }

    public ImportedKeysQuery WithForeignTableName(string foreignTableName)
    {
        Statement.GetParameter(3).SetValue(foreignTableName, (int)SqlDbType.NVarChar);
        return this;
    }

    public ImportedKeysQuery WithForeignSchemaName(string foreignSchemaName)
    {
        Statement.GetParameter(4).SetValue(foreignSchemaName, (int)SqlDbType.NVarChar);
        return this;
    }

    public ImportedKeysQuery WithForeignCatalogName(string foreignCatalogName)
    {
        Statement.GetParameter(5).SetValue(foreignCatalogName, (int)SqlDbType.NVarChar);
        return this;
    }
}
