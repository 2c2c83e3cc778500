/*
 * Describes the parameters and result columns of stored routines through sp_sproc_columns, with
 * the procedure variant chosen from the server version when the object is built. Callers bind the
 * five placeholders with the fluent With methods before Execute. Name patterns go through
 * SqlStringUtils.Escape, while catalog and ODBC version are passed unchanged. After execution the
 * columns are renamed to the FUNCTION_* names and the DATA_TYPE column gets a value filter.
 */
using System.Collections.Generic;
using System.Data;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Columns.Filters;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class FunctionColumnsQuery : PreparedQuery
{
    /// <summary>
    /// Each list entry is the zero-based position of a '?' in the text. "EXEC sp_sproc_columns_100
    /// " is 26 characters, so the first '?' is at 26 and the rest follow three apart; any edit to
    /// the text must update the list.
    /// </summary>
    private static readonly RdParsedStatement QueryForKatmaiOrNewer = new RdParsedStatement(
        "EXEC sp_sproc_columns_100 ?, ?, ?, ?, ?",
        new List<int> {26, 29, 32, 35, 38},
        new RdFullyQualifiedName("sp_sproc_columns_100")
    );

    private static readonly RdParsedStatement QueryForOldVersions = new RdParsedStatement(
        "EXEC sp_sproc_columns ?, ?, ?, ?, ?",
        new List<int> {22, 25, 28, 31, 34},
        new RdFullyQualifiedName("sp_sproc_columns")
    );

    public override string[] ColumnNames { get; } =
    {
        "FUNCTION_CAT",
        "FUNCTION_SCHEM",
        "FUNCTION_NAME",
        "COLUMN_NAME",
        "COLUMN_TYPE",
        "DATA_TYPE",
        "TYPE_NAME",
        "PRECISION",
        "LENGTH",
        "SCALE",
        "RADIX",
        "NULLABLE",
        "REMARKS",
        "COLUMN_DEF",
        "SQL_DATA_TYPE",
        "SQL_DATETIME_SUB",
        "CHAR_OCTET_LENGTH",
        "ORDINAL_POSITION",
        "IS_NULLABLE"
    };

    /// <summary>
    /// Index 5 is DATA_TYPE in ColumnNames, counting from FUNCTION_CAT at 0 to COLUMN_TYPE at 4.
    /// </summary>
    public override (int, IColumnValueFilter)[] Filters { get; } =
    {
        (5, DataTypeColumnValueFilter.Instance)
    };

    /// <summary>
    /// ChangeCatalog(2) ties the catalog handler to the value that WithCatalog binds.
    /// </summary>
    public FunctionColumnsQuery(SqlServerConnection connection)
        : base(connection, GetQuery(connection), ChangeCatalog(2))
    {
    }

    public FunctionColumnsQuery WithFunctionNamePattern(string functionNamePattern)
    {
        Statement.GetParameter(0)
            .SetValue(SqlStringUtils.Escape(functionNamePattern), (int)SqlDbType.NVarChar);
        return this;
    }

    public FunctionColumnsQuery WithSchemaPattern(string schemaPattern)
    {
        Statement.GetParameter(1)
            .SetValue(SqlStringUtils.Escape(schemaPattern), (int)SqlDbType.NVarChar);
        return this;
    }

    public FunctionColumnsQuery WithCatalog(string catalog)
    {
        Statement.GetParameter(2).SetValue(catalog, (int)SqlDbType.NVarChar);
        return this;
    }

    public FunctionColumnsQuery WithColumnNamePattern(string columnNamePattern)
    {
        Statement.GetParameter(3)
            .SetValue(SqlStringUtils.Escape(columnNamePattern), (int)SqlDbType.NVarChar);
        return this;
    }

    public FunctionColumnsQuery WithOdbcVersion(string version)
    {
        Statement.GetParameter(4).SetValue(version, (int)SqlDbType.NVarChar);
        return this;
    }

    /// <summary>
    /// Chosen once per instance, so the procedure variant is fixed for the life of the object.
    /// </summary>
    private static RdParsedStatement GetQuery(SqlServerConnection connection)
    {
        if (!connection.ServerVersion.IsKatmaiOrNewer())
        {
            return QueryForOldVersions;
        }

        return QueryForKatmaiOrNewer;
    }
}
