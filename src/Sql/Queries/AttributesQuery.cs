/*
 * Defines a prepared query for attribute metadata that always returns zero rows. The SELECT casts
 * NULL and 0 into typed, named columns, and `where 0 = 1` rejects every row. It has no parameters,
 * no procedure name and no catalog-switch handler, so running it yields only the column layout.
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries
{
  internal class AttributesQuery : PreparedQuery
  {
    /// <summary>
    /// The empty list means no placeholder positions, which matches a statement text with no
    /// question marks.
    /// </summary>
    private static readonly RdParsedStatement Query = new RdParsedStatement(
      @"SELECT
                cast(NULL as char(1)) as TYPE_CAT,
                cast(NULL as char(1)) as TYPE_SCHEM,
                cast(NULL as char(1)) as TYPE_NAME,
                cast(NULL as char(1)) as ATTR_NAME,
                cast(0 as int) as DATA_TYPE,
                cast(NULL as char(1)) as ATTR_TYPE_NAME,
                cast(0 as int) as ATTR_SIZE,
                cast(0 as int) as DECIMAL_DIGITS,
                cast(0 as int) as NUM_PREC_RADIX,
                cast(0 as int) as NULLABLE,
                cast(NULL as char(1)) as REMARKS,
                cast(NULL as char(1)) as ATTR_DEF,
                cast(0 as int) as SQL_DATA_TYPE,
                cast(0 as int) as SQL_DATETIME_SUB,
                cast(0 as int) as CHAR_OCTET_LENGTH,
                cast(0 as int) as ORDINAL_POSITION,
                cast(NULL as char(1)) as IS_NULLABLE,
                cast(NULL as char(1)) as SCOPE_CATALOG,
                cast(NULL as char(1)) as SCOPE_SCHEMA,
                cast(NULL as char(1)) as SCOPE_TABLE,
                cast(0 as smallint) as SOURCE_DATA_TYPE 
                where 0 = 1",
      new List<int>(),
      null,
      false);

    public override string[] ColumnNames { get; } = { };


    public AttributesQuery(SqlServerConnection connection) : base(connection, Query, null)
    {
    }
  }
}
