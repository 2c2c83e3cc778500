/*
 * Prepared query that returns no rows but a typed four-column layout (NAME, MAX_LEN,
 * DEFAULT_VALUE, DESCRIPTION), because `where 0 = 1` excludes every row; it takes no parameters
 * and switches no catalog.
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries
{
  internal class ClientInfoPropertiesQuery : PreparedQuery
  {
    private static readonly RdParsedStatement Query = new RdParsedStatement(@"SELECT
            cast(NULL as char(1)) as NAME,
            cast(0 as int) as MAX_LEN,
            cast(NULL as char(1)) as DEFAULT_VALUE,
            cast(NULL as char(1)) as DESCRIPTION 
            where 0 = 1",
      new List<int>(),
      null,
      false);

    public override string[] ColumnNames { get; } = { };

    public ClientInfoPropertiesQuery(SqlServerConnection connection) : base(connection, Query,
      null)
    {
    }
  }
}
