namespace SqlServerDriver.Backend.Enums;

/// <summary>
/// ODBC SQL type codes, as SQL Server's catalog procedures return them
/// </summary>
public enum OdbcType
{
    /// <summary>
    /// WVARCHAR and JdbcSqlType.NVarChar share -9, so that mapping keeps the number.
    /// </summary>
    GUID = -11,
    WLONGVARCHAR = -10,
    WVARCHAR = -9,
    WCHAR = -8,
    DOUBLE = 6
}
