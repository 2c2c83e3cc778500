/*
 * Runs sp_column_privileges to list privileges on a table's columns. Its four procedure parameters
 * are filled through chained With methods that each return the same query. ChangeCatalog is given
 * 2, the parameter index that WithCatalog fills.
 */
using System.Collections.Generic;
using System.Data;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.Queries
{
  internal class ColumnPrivilegesQuery : PreparedQuery
  {
    /// <summary>
    /// These are the offsets of each `?` in the text: the 20-character procedure name ends at
    /// offset 24, so the marks fall at 26, 29, 32 and 35.
    /// </summary>
    private static readonly RdParsedStatement Query = new RdParsedStatement(
      "EXEC sp_column_privileges ?, ?, ?, ?",
      new List<int> { 26, 29, 32, 35 },
      new RdFullyQualifiedName("sp_column_privileges", null, null),
      false);

    public override string[] ColumnNames { get; } =
    {
      "TABLE_CAT",
      "TABLE_SCHEM",
      "TABLE_NAME",
      "COLUMN_NAME",
      "GRANTOR",
      "GRANTEE",
      "PRIVILEGE",
      "IS_GRANTABLE"
    };

    public ColumnPrivilegesQuery(SqlServerConnection connection) : base(connection, Query, ChangeCatalog(2))
    {
    }

    public ColumnPrivilegesQuery WithTable(string table)
    {
      Statement.GetParameter(0).SetValue(table, (int)SqlDbType.NVarChar);
      return this;
    }

    public ColumnPrivilegesQuery WithSchema(string schema)
    {
      Statement.GetParameter(1).SetValue(schema, (int)SqlDbType.NVarChar);
      return this;
    }

    public ColumnPrivilegesQuery WithCatalog(string catalog)
    {
      Statement.GetParameter(2).SetValue(catalog, (int)SqlDbType.NVarChar);
      return this;
    }

    public ColumnPrivilegesQuery WithColumnPattern(string columnPattern)
    {
      // Only the column pattern goes through Escape; table, schema and catalog are set as given.
      Statement.GetParameter(3).SetValue(columnPattern.Escape(), (int)SqlDbType.NVarChar);
      return this;
    }
  }
}
