/*
 * Reads the maximum allowed value of the 'user connections' server option from sys.configurations
 * and returns it in one column under its own name.
 */
using System;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class MaxConnectionsQuery : PreparedQuery
{
    private static readonly RdParsedStatement Query = new RdParsedStatement(
        "SELECT maximum from sys.configurations where name = 'user connections'"
    );

    public override string[] ColumnNames { get; } = Array.Empty<string>();

    public MaxConnectionsQuery(SqlServerConnection connection)
        : base(connection, Query)
    {
    }
}
