/*
 * Lists the primary-key columns of a table through sp_pkeys, binding table, owner and qualifier in
 * that order, and renames the results to the JDBC primary-key column names. Table and schema go
 * through SqlStringUtils.Escape; the catalog does not.
 */
using System.Collections.Generic;
using System.Data;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class PrimaryKeysQuery : PreparedQuery
{
    /// <summary>
    /// "EXEC sp_pkeys " is 14 characters, so the '?' positions are 14, 17 and 20.
    /// </summary>
    private static readonly RdParsedStatement Query = new RdParsedStatement("EXEC sp_pkeys ?, ?, ?",
        new List<int> {14, 17, 20}, new RdFullyQualifiedName("sp_pkeys"));

    public override string[] ColumnNames { get; } =
    {
        "TABLE_CAT",
        "TABLE_SCHEM",
        "TABLE_NAME",
        "COLUMN_NAME",
        "KEY_SEQ",
        "PK_NAME"
    };

    /// <summary>
    /// Parameter 2 is the catalog that the handler reads.
    /// </summary>
    public PrimaryKeysQuery(SqlServerConnection connection)
        : base(connection, Query, ChangeCatalog(2))
    {
    }

    public PrimaryKeysQuery WithTable(string table)
    {
        Statement.GetParameter(0).SetValue(SqlStringUtils.Escape(table), (int)SqlDbType.NVarChar);
        return this;
    }

    public PrimaryKeysQuery WithSchema(string schema)
    {
        Statement.GetParameter(1).SetValue(SqlStringUtils.Escape(schema), (int)SqlDbType.NVarChar);
        return this;
    }

    public PrimaryKeysQuery WithCatalog(string catalog)
    {
        Statement.GetParameter(2).SetValue(catalog, (int)SqlDbType.NVarChar);
        return this;
    }
}
