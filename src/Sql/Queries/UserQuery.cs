/*
 * Asks the server for the current session's login name via SYSTEM_USER; the query takes no
 * parameters.
 */
using System;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class UserQuery(SqlServerConnection connection) : PreparedQuery(connection, Query)
{
    private static readonly RdParsedStatement Query = new ("select system_user", [], null, false);
    public override string[] ColumnNames { get; } = Array.Empty<string>();
}
