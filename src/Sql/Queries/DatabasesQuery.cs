/*
 * Lists every database on the server as one TABLE_CAT column, sorted by name, and runs the fixed
 * statement as a prepared statement through PreparedQuery.
 */
using System;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.Statements;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class DatabasesQuery : PreparedQuery
{
    private static readonly RdParsedStatement Query = new RdParsedStatement(
        "SELECT name AS TABLE_CAT " +
        "FROM sys.databases " +
        "order by name"
    );

    /// <summary>
    /// This array is empty, so no column is renamed and callers see the SQL alias TABLE_CAT.
    /// </summary>
    public override string[] ColumnNames { get; } = Array.Empty<string>();

    public DatabasesQuery(SqlServerConnection connection)
        : base(connection, Query)
    {
    }
}
