/*
 * Returns one row that holds SCHEMA_NAME(); the empty ColumnNames leaves the single result column
 * named as the server reports it.
 */
using System;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class DefaultSchemaQuery : PreparedQuery
{
    private static readonly RdParsedStatement Query = new RdParsedStatement("SELECT SCHEMA_NAME()");

    public override string[] ColumnNames { get; } = Array.Empty<string>();

    public DefaultSchemaQuery(SqlServerConnection connection)
        : base(connection, Query)
    {
    }
}
