namespace SqlServerDriver.Backend.Enums;

/// <summary>
/// java.sql.Types codes
/// </summary>
public enum JdbcSqlType
{
    /// <summary>
    /// DataTypeColumnValueFilter casts codes that are not listed here straight through, so unnamed
    /// values can occur.
    /// </summary>
    LongNVarChar = -16,
    NChar = -15,
    NVarChar = -9,
    Char = 1,
    Double = 8
}
