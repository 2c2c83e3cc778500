/*
 * Asks the server which columns best identify a row of a table. It calls sp_special_columns_100
 * when the connection's version passes IsKatmaiOrNewer and sp_special_columns otherwise. Callers
 * fill the seven procedure parameters through chained With methods, each returning the same query.
 * Results come back under the names in ColumnNames, with the DATA_TYPE column passed through a
 * filter. ChangeCatalog is given 2, the parameter index that WithCatalog fills.
 */
using System.Collections.Generic;
using System.Data;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Columns.Filters;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.Queries
{
  internal class BestRowIdentifierQuery : PreparedQuery
  {
    /// <summary>
    /// The numbers are the character offsets of each `?` in the text. `EXEC ` takes offsets 0–4 and
    /// the 22-character procedure name takes 5–26, so the first mark sits at 28 and each later one
    /// 3 further on.
    /// </summary>
    private static readonly RdParsedStatement QueryForKatmaiOrNewer = new RdParsedStatement(
      "EXEC sp_special_columns_100 ?, ?, ?, ?, ?, ?, ?",
      new List<int> { 28, 31, 34, 37, 40, 43, 46 },
      new RdFullyQualifiedName("sp_special_columns_100", null, null),
      false);

    /// <summary>
    /// Same layout with an 18-character procedure name, so the first `?` is at 24.
    /// </summary>
    private static readonly RdParsedStatement QueryForOldVersions = new RdParsedStatement(
      "EXEC sp_special_columns ?, ?, ?, ?, ?, ?, ?",
      new List<int> { 24, 27, 30, 33, 36, 39, 42 },
      new RdFullyQualifiedName("sp_special_columns", null, null),
      false);

    private const int BestRowTemporary = 0;

    public override string[] ColumnNames { get; } =
    {
      "SCOPE",
      "COLUMN_NAME",
      "DATA_TYPE",
      "TYPE_NAME",
      "COLUMN_SIZE",
      "BUFFER_LENGTH",
      "DECIMAL_DIGITS",
      "PSEUDO_COLUMN"
    };

    /// <summary>
    /// Index 2 is DATA_TYPE in ColumnNames.
    /// </summary>
    public override (int, IColumnValueFilter)[] Filters { get; } =
    {
      (2, DataTypeColumnValueFilter.Instance)
    };

    public BestRowIdentifierQuery(SqlServerConnection connection) : base(connection, GetQuery(connection),
      ChangeCatalog(2))
    {
    }

    public BestRowIdentifierQuery WithTable(string table)
    {
      // Only the table name goes through Escape; the other values are set as given.
      Statement.GetParameter(0).SetValue(table.Escape(), (int)SqlDbType.NVarChar);
      return this;
    }

    public BestRowIdentifierQuery WithSchema(string schema)
    {
      Statement.GetParameter(1).SetValue(schema, (int)SqlDbType.NVarChar);
      return this;
    }

    public BestRowIdentifierQuery WithCatalog(string catalog)
    {
      Statement.GetParameter(2).SetValue(catalog, (int)SqlDbType.NVarChar);
      return this;
    }

    public BestRowIdentifierQuery WithColumnType(string columnType)
    {
      Statement.GetParameter(3).SetValue(columnType, (int)SqlDbType.NVarChar);
      return this;
    }

    public BestRowIdentifierQuery WithScope(int scope)
    {
      // A scope of 0 maps to "C"; every other value maps to "T".
      Statement.GetParameter(4).SetValue(scope == BestRowTemporary ? "C" /*odbc.SQLSPECIALCOLUMNS_SCOPE_CURROW*/
        : "T" /*odbc.SQLSPECIALCOLUMNS_SCOPE_TRANSACTION*/, (int)SqlDbType.NVarChar);
      return this;
    }

    public BestRowIdentifierQuery WithNullability(bool isNullable)
    {
      // true is sent as "U", false as "O".
      Statement.GetParameter(5).SetValue(isNullable ? "U" : "O", (int)SqlDbType.NVarChar);
      return this;
    }

    public BestRowIdentifierQuery WithOdbcVersion(string version)
    {
      Statement.GetParameter(6).SetValue(version, (int)SqlDbType.NVarChar);
      return this;
    }

    private static RdParsedStatement GetQuery(SqlServerConnection connection) =>
      connection.ServerVersion.IsKatmaiOrNewer() ? QueryForKatmaiOrNewer : QueryForOldVersions;
  }
}
