/*
 * Builds the column-metadata query, choosing once at construction between sp_columns_100 with six
 * parameters for Katmai-or-newer servers and sp_columns with five for older ones. The procedure's
 * rows are captured into a table variable via INSERT ... EXEC. They are then re-selected with
 * renamed columns, identity and computed flags turned into YES/NO text, and a fixed ordering.
 * Setters write positional parameters and return the same instance. Those that depend on the
 * version check it again, so their indexes match the statement the constructor chose.
 */
using System;
using System.Data;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Columns.Filters;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class TableColumnsQuery(SqlServerConnection connection) : PreparedQuery(connection, GetQuery(connection), PreparedQuery.ChangeCatalog(2))
{
    /// <summary>
    /// Both variants are built once, when the type is initialised, from the same template and are
    /// shared by every instance.
    /// </summary>
    private static readonly RdParsedStatement QueryForKatmaiOrNewer = CreateQuery(true);
    private static readonly RdParsedStatement QueryForOldVersions = CreateQuery(false);

    public override string[] ColumnNames { get; } = Array.Empty<string>();

    /// <summary>
    /// Index 4 lines up with DATA_TYPE in the zero-based select list, pairing that column with
    /// DataTypeColumnValueFilter.
    /// </summary>
    public override (int, IColumnValueFilter)[] Filters { get; } =
    [
        (4, DataTypeColumnValueFilter.Instance),
    ];

    public TableColumnsQuery WithTableNamePattern(string tableNamePattern)
    {
        Statement.GetParameter(0).SetValue(tableNamePattern.Escape(), (int)SqlDbType.NVarChar);
        return this;
    }

    public TableColumnsQuery WithSchemaPattern(string schemaPattern)
    {
        Statement.GetParameter(1).SetValue(schemaPattern.Escape(), (int)SqlDbType.NVarChar);
        return this;
    }

    public TableColumnsQuery WithCatalog(string catalog)
    {
        Statement.GetParameter(2).SetValue(catalog, (int)SqlDbType.NVarChar);
        return this;
    }

    public TableColumnsQuery WithColumnNamePattern(string columnNamePattern)
    {
        Statement.GetParameter(3).SetValue(columnNamePattern.Escape(), (int)SqlDbType.NVarChar);
        return this;
    }

    /// <summary>
    /// Older servers have no sparse-columns parameter, so the call does nothing there; on newer
    /// ones true sends "2" and false sends "0".
    /// </summary>
    public TableColumnsQuery WithSparseColumnsVisibility(bool showSparseColumns)
    {
        if (Connection.ServerVersion.IsKatmaiOrNewer())
        {
            Statement.GetParameter(4).SetValue(showSparseColumns ? "2" : "0", (int)SqlDbType.NVarChar);
        }

        return this;
    }

    /// <summary>
    /// On newer servers the ODBC version follows the sparse-columns parameter at index 5; on older
    /// ones it takes index 4, the last of five.
    /// </summary>
    public TableColumnsQuery WithOdbcVersion(string version)
    {
        var idx = Connection.ServerVersion.IsKatmaiOrNewer() ? 5 : 4;
        Statement.GetParameter(idx).SetValue(version, (int)SqlDbType.NVarChar);
        return this;
    }

    private static RdParsedStatement GetQuery(SqlServerConnection connection)
    {
        return connection.ServerVersion.IsKatmaiOrNewer()
            ? QueryForKatmaiOrNewer
            : QueryForOldVersions;
    }

    private static RdParsedStatement CreateQuery(bool isKatmaiOrNewer)
    {
        // The {0} slot receives the EXEC call from GetSpColumns. Because the text goes through
        // string.Format, any brace added to it must be doubled.
        var query = """
                    DECLARE @mssqljdbc_temp_sp_columns_result TABLE(TABLE_QUALIFIER SYSNAME, TABLE_OWNER SYSNAME,
                                        TABLE_NAME SYSNAME, COLUMN_NAME SYSNAME, DATA_TYPE SMALLINT, TYPE_NAME SYSNAME, PRECISION INT,
                                        LENGTH INT, SCALE SMALLINT, RADIX SMALLINT, NULLABLE SMALLINT, REMARKS VARCHAR(254), COLUMN_DEF NVARCHAR(4000),
                                        SQL_DATA_TYPE SMALLINT, SQL_DATETIME_SUB SMALLINT, CHAR_OCTET_LENGTH INT, ORDINAL_POSITION INT,
                                        IS_NULLABLE VARCHAR(254), SS_IS_SPARSE SMALLINT, SS_IS_COLUMN_SET SMALLINT, SS_IS_COMPUTED SMALLINT,
                                        SS_IS_IDENTITY SMALLINT, SS_UDT_CATALOG_NAME NVARCHAR(128), SS_UDT_SCHEMA_NAME NVARCHAR(128),
                                        SS_UDT_ASSEMBLY_TYPE_NAME NVARCHAR(max), SS_XML_SCHEMACOLLECTION_CATALOG_NAME NVARCHAR(128),
                                        SS_XML_SCHEMACOLLECTION_SCHEMA_NAME NVARCHAR(128), SS_XML_SCHEMACOLLECTION_NAME NVARCHAR(128),
                                        SS_DATA_TYPE TINYINT);

                                        INSERT INTO @mssqljdbc_temp_sp_columns_result {0};

                                        SELECT TABLE_QUALIFIER AS TABLE_CAT, TABLE_OWNER AS TABLE_SCHEM, TABLE_NAME, COLUMN_NAME, DATA_TYPE,
                                        TYPE_NAME, PRECISION AS COLUMN_SIZE, LENGTH AS BUFFER_LENGTH, SCALE AS DECIMAL_DIGITS, RADIX AS NUM_PREC_RADIX,
                                        NULLABLE, REMARKS, COLUMN_DEF, SQL_DATA_TYPE, SQL_DATETIME_SUB, CHAR_OCTET_LENGTH, ORDINAL_POSITION, IS_NULLABLE,
                                        NULL AS SCOPE_CATALOG, NULL AS SCOPE_SCHEMA, NULL AS SCOPE_TABLE, SS_DATA_TYPE AS SOURCE_DATA_TYPE,
                                        CASE SS_IS_IDENTITY WHEN 0 THEN 'NO' WHEN 1 THEN 'YES' WHEN '' THEN '' END AS IS_AUTOINCREMENT,
                                        CASE SS_IS_COMPUTED WHEN 0 THEN 'NO' WHEN 1 THEN 'YES' WHEN '' THEN '' END AS IS_GENERATEDCOLUMN, 
                                        SS_IS_SPARSE, SS_IS_COLUMN_SET, SS_UDT_CATALOG_NAME, SS_UDT_SCHEMA_NAME, SS_UDT_ASSEMBLY_TYPE_NAME,
                                        SS_XML_SCHEMACOLLECTION_CATALOG_NAME, SS_XML_SCHEMACOLLECTION_SCHEMA_NAME, SS_XML_SCHEMACOLLECTION_NAME 
                                        FROM @mssqljdbc_temp_sp_columns_result ORDER BY TABLE_CAT, TABLE_SCHEM, TABLE_NAME, ORDINAL_POSITION;
                    """;

        // Six offsets for the newer call and five for the older one, one per ? in the formatted
        // text; editing the template before or inside {0} shifts them.
        return new RdParsedStatement(
            string.Format(query, GetSpColumns(isKatmaiOrNewer)),
            isKatmaiOrNewer
                ? [1050, 1053, 1056, 1059, 1062, 1065]
                : [1046, 1049, 1052, 1055, 1058],
            null,
            false
        );
    }

    /// <summary>
    /// The placeholder counts here must stay equal to the offset lists in CreateQuery and to the
    /// highest index the setters use.
    /// </summary>
    private static string GetSpColumns(bool isKatmaiOrNewer)
    {
        return isKatmaiOrNewer switch
        {
            true => "EXEC sp_columns_100 ?, ?, ?, ?, ?, ?",
            _ => "EXEC sp_columns ?, ?, ?, ?, ?"
        };
    }
}
