/*
 * Returns an empty result shaped like a supertables listing: WHERE 0 = 1 yields no rows, and each
 * column is a NULL cast to char(1) so it still has a type.
 */
using System;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class SuperTablesQuery(SqlServerConnection connection) : PreparedQuery(connection, Query)
{
    private static readonly RdParsedStatement Query = new (
        """
        SELECT
                        cast(NULL as char(1)) as TYPE_CAT,
                        cast(NULL as char(1)) as TYPE_SCHEM,
                        cast(NULL as char(1)) as TYPE_NAME,
                        cast(NULL as char(1)) as SUPERTABLE_NAME 
                        where 0 = 1
        """,
        [],
        null,
        false
    );

    public override string[] ColumnNames { get; } = Array.Empty<string>();
}
