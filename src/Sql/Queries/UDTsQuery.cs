/*
 * Yields an empty user-defined-types result: WHERE 0 = 1 removes the single row. The casts give
 * each of the seven columns a type: char(1) for text, int for DATA_TYPE and smallint for
 * BASE_TYPE.
 */
using System;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class UDTsQuery(SqlServerConnection connection) : PreparedQuery(connection, Query)
{
    private static readonly RdParsedStatement Query = new (
        """
        SELECT 
                        cast(NULL as char(1)) as TYPE_CAT,
                        cast(NULL as char(1)) as TYPE_SCHEM,
                        cast(NULL as char(1)) as TYPE_NAME,
                        cast(NULL as char(1)) as CLASS_NAME,
                        cast(0 as int) as DATA_TYPE,
                        cast(NULL as char(1)) as REMARKS,
                        cast(0 as smallint) as BASE_TYPE
                        where 0 = 1
        """,
        [],
        null,
        false
    );

    public override string[] ColumnNames { get; } = Array.Empty<string>();
}
