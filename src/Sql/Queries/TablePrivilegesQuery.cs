/*
 * Prepares an sp_table_privileges call for table-level privileges. Setters for table pattern,
 * schema pattern and catalog write positions 0 to 2 and return the same instance.
 */
using System.Data;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.Queries;

/// <summary>
/// ChangeCatalog receives 2, the index WithCatalog writes.
/// </summary>
internal class TablePrivilegesQuery(SqlServerConnection connection) : PreparedQuery(connection, Query, PreparedQuery.ChangeCatalog(2))
{
    /// <summary>
    /// Offsets 25, 28 and 31 are where the three ? markers sit in the text; they must move with any
    /// edit.
    /// </summary>
    private static readonly RdParsedStatement Query = new (
        "EXEC sp_table_privileges ?, ?, ?",
        [25, 28, 31],
        new RdFullyQualifiedName("sp_table_privileges"),
        false
    );

    public override string[] ColumnNames { get; } =
    [
        "TABLE_CAT",
        "TABLE_SCHEM",
        "TABLE_NAME",
        "GRANTOR",
        "GRANTEE",
        "PRIVILEGE",
        "IS_GRANTABLE",
    ];

    public TablePrivilegesQuery WithTableNamePattern(string tableNamePattern)
    {
        Statement.GetParameter(0).SetValue(tableNamePattern.Escape(), (int)SqlDbType.NVarChar);
        return this;
    }

    public TablePrivilegesQuery WithSchemaPattern(string schemaPattern)
    {
        Statement.GetParameter(1).SetValue(schemaPattern.Escape(), (int)SqlDbType.NVarChar);
        return this;
    }

    public TablePrivilegesQuery WithCatalog(string catalog)
    {
        Statement.GetParameter(2).SetValue(catalog, (int)SqlDbType.NVarChar);
        return this;
    }
}
