/*
 * Statement query used for prepared execution: on top of the base query settings it carries a
 * Lifetime, an optional parameter definition string and the list of statement parameters to bind.
 */
using SqlServerDriver.Backend.Enums;
using SqlServerDriver.Backend.Jdbc.Statements.Parameters;
using JdbcDriver.Backend.Contracts.Enums;
using JetBrains.Lifetimes;
using System.Collections.Generic;

namespace SqlServerDriver.Backend.Jdbc.Statements.Queries;

internal class PreparedStatementQuery : StatementQuery
{
    public PreparedStatementQuery(
        Lifetime lifetime,
        ExecutionMethod executionMethod,
        ExecutionMode executionMode,
        JdbcResultSetType resultSetType,
        JdbcResultSetConcurrency resultSetConcurrency,
        string sql,
        int timeout,
        string? parametersDefinition,
        IReadOnlyList<SqlServerStatementParameter> parameters)
        : base(
            executionMethod,
            executionMode,
            resultSetType,
            resultSetConcurrency,
            sql,
            timeout)
    {
        Lifetime = lifetime;
        ParametersDefinition = parametersDefinition;
        Parameters = parameters;
    }

    public Lifetime Lifetime { get; }

    public string? ParametersDefinition { get; }

    /// <summary>
    /// Stored by reference, so changes made later to the same parameter objects are seen through
    /// this query.
    /// </summary>
    public IReadOnlyList<SqlServerStatementParameter> Parameters { get; }
}
