/*
 * Reports index and statistics details for one table through sp_statistics, with the procedure
 * variant chosen from the server version when the object is built. The six With methods fill
 * placeholders in the procedure's argument order: table, owner, qualifier, index name, uniqueness
 * and accuracy. Table and index name go through SqlStringUtils.Escape, while schema and catalog do
 * not. The results are renamed to the JDBC index-info column names.
 */
using System.Collections.Generic;
using System.Data;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class IndexInfoQuery : PreparedQuery
{
    /// <summary>
    /// "EXEC sp_statistics_100 " is 23 characters, so the six '?' positions start at 23 and step by
    /// three.
    /// </summary>
    private static readonly RdParsedStatement QueryForKatmaiOrNewer = new RdParsedStatement(
        "EXEC sp_statistics_100 ?, ?, ?, ?, ?, ?",
        new List<int> {23, 26, 29, 32, 35, 38},
        new RdFullyQualifiedName("sp_statistics_100")
    );

    private static readonly RdParsedStatement QueryForOldVersions = new RdParsedStatement(
        "EXEC sp_statistics ?, ?, ?, ?, ?, ?",
        new List<int> {19, 22, 25, 28, 31, 34},
        new RdFullyQualifiedName("sp_statistics")
    );

    public override string[] ColumnNames { get; } =
    {
        "TABLE_CAT",
        "TABLE_SCHEM",
        "TABLE_NAME",
        "NON_UNIQUE",
        "INDEX_QUALIFIER",
        "INDEX_NAME",
        "TYPE",
        "ORDINAL_POSITION",
        "COLUMN_NAME",
        "ASC_OR_DESC",
        "CARDINALITY",
        "PAGES",
        "FILTER_CONDITION"
    };

    /// <summary>
    /// Parameter 2 holds the catalog that the handler reads during execution.
    /// </summary>
    public IndexInfoQuery(SqlServerConnection connection)
        : base(connection, GetQuery(connection), ChangeCatalog(2))
    {
    }

    public IndexInfoQuery WithTable(string table)
    {
        Statement.GetParameter(0).SetValue(SqlStringUtils.Escape(table), (int)SqlDbType.NVarChar);
        return this;
    }

    public IndexInfoQuery WithSchema(string schema)
    {
        Statement.GetParameter(1).SetValue(schema, (int)SqlDbType.NVarChar);
        return this;
    }

    public IndexInfoQuery WithCatalog(string catalog)
    {
        Statement.GetParameter(2).SetValue(catalog, (int)SqlDbType.NVarChar);
        return this;
    }

    public IndexInfoQuery WithIndexNamePattern(string indexNamePattern)
    {
        Statement.GetParameter(3)
            .SetValue(SqlStringUtils.Escape(indexNamePattern), (int)SqlDbType.NVarChar);
        return this;
    }

    public IndexInfoQuery WithUniqueness(bool isUnique)
    {
        // sp_statistics takes 'Y' to list only unique indexes and 'N' to list all of them.
        Statement.GetParameter(4).SetValue(isUnique ? "Y" : "N", (int)SqlDbType.NVarChar);
        return this;
    }

    public IndexInfoQuery WithApproximation(bool approximate)
    {
        // 'Q' and 'E' are the two accuracy codes that sp_statistics accepts; true selects 'Q'.
        Statement.GetParameter(5).SetValue(approximate ? "Q" : "E", (int)SqlDbType.NVarChar);
        return this;
    }

    private static RdParsedStatement GetQuery(SqlServerConnection connection)
    {
        if (!connection.ServerVersion.IsKatmaiOrNewer())
        {
            return QueryForOldVersions;
        }

        return QueryForKatmaiOrNewer;
    }
}
