/*
 * Returns a result set that is always empty but carries the twelve JDBC pseudo-column headers,
 * because WHERE 0 = 1 filters out the one constant row.
 */
using System;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class PseudoColumnsQuery : PreparedQuery
{
    /// <summary>
    /// The casts fix each column's type even though no row comes back: the char(1) columns are NULL
    /// placeholders and the int columns are 0.
    /// </summary>
    private static readonly RdParsedStatement Query = new RdParsedStatement(
        "SELECT \r\n                cast(NULL as char(1)) as TABLE_CAT,\r\n                cast(NULL as char(1)) as TABLE_SCHEM,\r\n                cast(NULL as char(1)) as TABLE_NAME,\r\n                cast(NULL as char(1)) as COLUMN_NAME,\r\n                cast(0 as int) as DATA_TYPE,\r\n                cast(0 as int) as COLUMN_SIZE,\r\n                cast(0 as int) as DECIMAL_DIGITS,\r\n                cast(0 as int) as NUM_PREC_RADIX,\r\n                cast(NULL as char(1)) as COLUMN_USAGE,\r\n                cast(NULL as char(1)) as REMARKS,\r\n                cast(0 as int) as CHAR_OCTET_LENGTH,\r\n                cast(NULL as char(1)) as IS_NULLABLE\r\n                where 0 = 1"
    );


    /// <summary>
    /// This array is empty, so the SQL aliases stay as the column names.
    /// </summary>
    public override string[] ColumnNames { get; } = Array.Empty<string>();

    public PseudoColumnsQuery(SqlServerConnection connection)
        : base(connection, Query)
    {
    }
}
