/*
 * Returns three fixed table type names without reading any catalog; the first branch names the
 * single column TABLE_TYPE, and UNION removes duplicates.
 */
using System;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class TableTypesQuery(SqlServerConnection connection) : PreparedQuery(connection, Query)
{
    private static readonly RdParsedStatement Query = new ("SELECT 'VIEW' 'TABLE_TYPE' UNION SELECT 'TABLE' UNION SELECT 'SYSTEM TABLE'", [], null, false);
    public override string[] ColumnNames { get; } = Array.Empty<string>();
}
