/*
 * Looks up size, precision, scale and nullability of an assembly type by name in
 * sys.assembly_types; WithUdtName fills the single ? at offset 86 and returns the same instance.
 */
using System;
using System.Data;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class UdtInfoQuery(SqlServerConnection connection) : PreparedQuery(connection, Query)
{
    private static readonly RdParsedStatement Query = new (
        "select max_length, precision, scale, is_nullable from sys.assembly_types where name = ?",
        [86],
        null,
        false
    );

    public override string[] ColumnNames { get; } = Array.Empty<string>();

    public UdtInfoQuery WithUdtName(string udtName)
    {
        Statement.GetParameter(0).SetValue(udtName, (int)SqlDbType.NVarChar);
        return this;
    }
}
