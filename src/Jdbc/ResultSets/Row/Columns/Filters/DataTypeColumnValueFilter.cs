using SqlServerDriver.Backend.Enums;

namespace SqlServerDriver.Backend.Jdbc.ResultSets.Row.Columns.Filters;

/// <summary>
/// Small column replacements, that happens due to differences in Jdbc and MS specs.
/// Can be used to replace literal types
/// </summary>
internal class DataTypeColumnValueFilter : IColumnValueFilter
{
    /// <summary>
    /// The constructor is private, so the shared stateless instance is the only one.
    /// </summary>
    private DataTypeColumnValueFilter()
    {
    }

    public static DataTypeColumnValueFilter Instance { get; } = new();

    /// <summary>
    /// The incoming integer width is kept, for example a short -8 (WCHAR) becomes a short -15
    /// (NChar). Values that are not integers pass through.
    /// </summary>
    public object Convert(object val) => val switch
    {
        byte dataType => (byte)Replace((OdbcType)dataType),
        short dataType => (short)Replace((OdbcType)dataType),
        int dataType => (int)Replace((OdbcType)dataType),
        long dataType => (long)Replace((OdbcType)dataType),
        _ => val
    };

    /// <summary>
    /// Codes that are not listed are cast through unchanged, so a 4 stays a 4.
    /// </summary>
    private JdbcSqlType Replace(OdbcType odbcType) => odbcType switch
    {
        // convert these types to jdbc equivalents
        OdbcType.GUID => JdbcSqlType.Char,
        OdbcType.DOUBLE => JdbcSqlType.Double,
        OdbcType.WCHAR => JdbcSqlType.NChar,
        OdbcType.WVARCHAR => JdbcSqlType.NVarChar,
        OdbcType.WLONGVARCHAR => JdbcSqlType.LongNVarChar,
        _ => (JdbcSqlType)odbcType
    };
}
