/*
 * Holds the one statement that the imported-key and exported-key lookups share. The sp_fkeys
 * output is inserted into a table variable, which is then joined to sys.foreign_keys to add
 * JDBC-style update and delete rules. Each subclass chooses which of the six placeholders carry
 * values and which parameter index holds the catalog for the catalog-change handler.
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.Statements;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;

namespace SqlServerDriver.Backend.Sql.Queries;

internal abstract class ForeignKeysQuery : PreparedQuery
{
    /// <summary>
    /// The six arguments follow sp_fkeys order: primary table name, owner and qualifier, then
    /// foreign table name, owner and qualifier; the list has one entry per placeholder, three
    /// apart. The CASE maps sys.foreign_keys actions to JDBC rule codes: CASCADE (1) becomes 0 and
    /// NO ACTION (0) becomes 3. The LEFT JOIN matches on key name and schema and keeps unmatched
    /// rows, whose two rule columns are then NULL.
    /// </summary>
    private static readonly RdParsedStatement Query = new RdParsedStatement("DECLARE @tempTableName TABLE (\r\n                     PKTABLE_QUALIFIER sysname,\r\n                     PKTABLE_OWNER sysname,\r\n                     PKTABLE_NAME sysname,\r\n                     PKCOLUMN_NAME sysname,\r\n                     FKTABLE_QUALIFIER sysname,\r\n                     FKTABLE_OWNER sysname,\r\n                     FKTABLE_NAME sysname,\r\n                     FKCOLUMN_NAME sysname,\r\n                     KEY_SEQ smallint, \r\n                     UPDATE_RULE smallint, \r\n                     DELETE_RULE smallint, \r\n                     FK_NAME sysname,\r\n                     PK_NAME sysname,\r\n                     DEFERRABILITY smallint);\r\n\r\n                  INSERT INTO @tempTableName EXEC sp_fkeys ?, ?, ?, ?, ?, ?;\r\n\r\n                  SELECT t.PKTABLE_QUALIFIER AS PKTABLE_CAT,\r\n                   t.PKTABLE_OWNER AS PKTABLE_SCHEM,\r\n                   t.PKTABLE_NAME,\r\n                   t.PKCOLUMN_NAME,\r\n                   t.FKTABLE_QUALIFIER AS FKTABLE_CAT,\r\n                   t.FKTABLE_OWNER AS FKTABLE_SCHEM,\r\n                   t.FKTABLE_NAME,\r\n                   t.FKCOLUMN_NAME,\r\n                   t.KEY_SEQ,\r\n                   CASE s.update_referential_action\r\n                       WHEN 1 THEN 0\r\n                       WHEN 0 THEN 3\r\n                       WHEN 2 THEN 2\r\n                       WHEN 3 THEN 4\r\n                   END AS UPDATE_RULE,\r\n                   CASE s.delete_referential_action\r\n                       WHEN 1 THEN 0\r\n                       WHEN 0 THEN 3\r\n                       WHEN 2 THEN 2\r\n                       WHEN 3 THEN 4\r\n                   END AS DELETE_RULE,\r\n                   t.FK_NAME,\r\n                   t.PK_NAME,\r\n                   t.DEFERRABILITY\r\n            FROM @tempTableName t\r\n            LEFT JOIN sys.foreign_keys s ON t.FK_NAME = s.name COLLATE database_default\r\n            AND schema_id(t.FKTABLE_OWNER) = s.schema_id\r\n            ORDER BY PKTABLE_CAT,\r\n                     PKTABLE_SCHEM,\r\n                     PKTABLE_NAME,\r\n                     KEY_SEQ",
        new List<int> {715, 718, 721, 724, 727, 730});

    public override string[] ColumnNames { get; } = System.Array.Empty<string>();

    /// <summary>
    /// catalogParameterPosition is the placeholder index whose bound value the ChangeCatalog
    /// handler reads during execution.
    /// </summary>
    protected ForeignKeysQuery(SqlServerConnection connection, int catalogParameterPosition)
        : base(connection, Query, ChangeCatalog(catalogParameterPosition))
    {
    }
}
