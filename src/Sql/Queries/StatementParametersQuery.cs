/*
 * Asks the server to describe the undeclared parameters of a SQL text through
 * sp_describe_undeclared_parameters; WithSql binds the text as the single NVarChar argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Exceptions.Utils;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class StatementParametersQuery : PreparedQuery
{
    /// <summary>
    /// "exec sp_describe_undeclared_parameters " is 39 characters, so the only '?' sits at 39.
    /// </summary>
    private static readonly RdParsedStatement DenaliOrNewerQuery = new RdParsedStatement(
        "exec sp_describe_undeclared_parameters ?",
        new List<int> {39}
    );


    public override string[] ColumnNames { get; } = Array.Empty<string>();

    public StatementParametersQuery(SqlServerConnection connection)
        : base(connection, GetQuery(connection))
    {
    }

    public StatementParametersQuery WithSql(string sql)
    {
        Statement.GetParameter(0).SetValue(sql, (int)SqlDbType.NVarChar);
        return this;
    }

    private static RdParsedStatement GetQuery(SqlServerConnection connection)
    {
        // This runs inside the base-constructor call, so on older servers construction throws
        // before any statement is created.
        if (!connection.ServerVersion.IsDenaliOrNewer())
        {
            throw ExpectedExceptionFactory.QueryNotSupportedBecauseOfServerVersion();
        }

        return DenaliOrNewerQuery;
    }
}
