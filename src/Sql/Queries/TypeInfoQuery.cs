/*
 * Prepares a data-type listing call, choosing at construction between sp_datatype_info_100 on
 * Katmai-or-newer servers and sp_datatype_info on older ones. Both take only the ODBC version,
 * passed as the named argument @ODBCVer.
 */
using System.Data;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Columns.Filters;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class TypeInfoQuery(SqlServerConnection connection) : PreparedQuery(connection, GetQuery(connection))
{
    private static readonly RdParsedStatement QueryForKatmaiOrNewer = new (
        "EXEC sp_datatype_info_100 @ODBCVer = ?",
        [37],
        new RdFullyQualifiedName("sp_datatype_info_100"),
        false
    );

    private static readonly RdParsedStatement QueryForOldVersions = new (
        "EXEC sp_datatype_info @ODBCVer = ?",
        [33],
        new RdFullyQualifiedName("sp_datatype_info"),
        false
    );

    public override string[] ColumnNames { get; } =
    [
        "TYPE_NAME",
        "DATA_TYPE",
        "PRECISION",
        "LITERAL_PREFIX",
        "LITERAL_SUFFIX",
        "CREATE_PARAMS",
        "NULLABLE",
        "CASE_SENSITIVE",
        "SEARCHABLE",
        "UNSIGNED_ATTRIBUTE",
        "FIXED_PREC_SCALE",
        "AUTO_INCREMENT",
        "LOCAL_TYPE_NAME",
        "MINIMUM_SCALE",
        "MAXIMUM_SCALE",
        "SQL_DATA_TYPE",
        "SQL_DATETIME_SUB",
        "NUM_PREC_RADIX",
    ];

    /// <summary>
    /// Index 1 pairs DATA_TYPE, the second entry of ColumnNames, with DataTypeColumnValueFilter.
    /// </summary>
    public override (int, IColumnValueFilter)[] Filters { get; } =
    [
        (1, DataTypeColumnValueFilter.Instance),
    ];

    /// <summary>
    /// Parameter 0 is the only one in either variant, so this setter works whichever statement was
    /// chosen.
    /// </summary>
    public TypeInfoQuery WithOdbcVersion(string version)
    {
        Statement.GetParameter(0).SetValue(version, (int)SqlDbType.NVarChar);
        return this;
    }

    private static RdParsedStatement GetQuery(SqlServerConnection connection)
    {
        return connection.ServerVersion.IsKatmaiOrNewer()
            ? QueryForKatmaiOrNewer
            : QueryForOldVersions;
    }
}
