/*
 * Prepared statement built from an RdParsedStatement. The constructor wraps it in a
 * ParsedStatement and creates one SqlServerStatementParameter per parameter position; all of them
 * share the value getter provider. Those parameter objects live as long as the statement. Each
 * execution builds a new PreparedStatementQuery from the current parameters: SQL with its markers
 * replaced, a parameter definition string from the connection, and the parameters themselves. That
 * query goes to the matching inherited method of SqlServerStatement. Parameter metadata is
 * delegated to the injected provider.
 */
using System.Collections.Generic;
using System.Linq;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Interfaces;
using JdbcDriver.Backend.Contracts.Models;
using JetBrains.Lifetimes;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Enums;
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Jdbc.Statements.Execution.Interfaces;
using SqlServerDriver.Backend.Jdbc.Statements.Parameters;
using SqlServerDriver.Backend.Jdbc.Statements.Parameters.Retrieval.Providers;
using SqlServerDriver.Backend.Jdbc.Statements.Parsing;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;

namespace SqlServerDriver.Backend.Jdbc.Statements;

internal class SqlServerPreparedStatement : SqlServerStatement<PreparedStatementQuery>, IJdbcPreparedStatement
{
    protected readonly IParameterMetadataProvider ParameterMetadataProvider;

    protected readonly ParsedStatement ParsedStatement;
    /// <summary>
    /// One entry per marker position, in the same order as ParsedStatement.ParameterPositions. The
    /// list is fixed after construction, but each parameter's value can still be set between
    /// executions.
    /// </summary>
    protected readonly IReadOnlyList<SqlServerStatementParameter> Parameters;

    public IReadOnlyList<IJdbcStatementParameter> StatementParameters => Parameters;

    public SqlServerPreparedStatement(RdParsedStatement rdParsedStatement,
                                      ExecutionMode executionMode,
                                      JdbcResultSetType resultSetType,
                                      JdbcResultSetConcurrency concurrency,
                                      JdbcResultSetHoldability holdability,
                                      int maxFieldSize,
                                      int maxRows,
                                      int fetchSize,
                                      FetchDirection fetchDirection,
                                      int queryTimeout,
                                      LifetimeDefinition lifetimeDefinition,
                                      SqlServerConnection connection,
                                      IJdbcEntitiesFactory entitiesFactory,
                                      IStatementExecutor<PreparedStatementQuery> executor,
                                      IValueGetterProvider valueGetterProvider,
                                      IParameterMetadataProvider parameterMetadataProvider)
        : base(executionMode,
               resultSetType,
               concurrency,
               holdability,
               maxFieldSize,
               maxRows,
               fetchSize,
               fetchDirection,
               queryTimeout,
               lifetimeDefinition,
               connection,
               entitiesFactory,
               executor)
    {
        ParameterMetadataProvider = parameterMetadataProvider;

        ParsedStatement = new ParsedStatement(rdParsedStatement);

        // The position value is ignored; only the number of positions matters. For example, three
        // markers give three fresh parameters.
        Parameters = ParsedStatement.ParameterPositions.Select((x) => new SqlServerStatementParameter(valueGetterProvider))
                                  .ToArray();
    }

    public virtual ExecutionResult Execute()
    {
        var statementQuery = CreateQuery(ExecutionMethod.Execute);

        return Execute(statementQuery);
    }

    public virtual int ExecuteUpdate()
    {
        var statementQuery = CreateQuery(ExecutionMethod.Update);

        return ExecuteUpdate(statementQuery);
    }

    public virtual IJdbcResultSet ExecuteQuery()
    {
        var statementQuery = CreateQuery(ExecutionMethod.Query);

        return ExecuteQuery(statementQuery);
    }

    /// <summary>
    /// Both the parsed statement and the current parameter objects go to the provider, so the
    /// metadata reflects the state at the time of the call.
    /// </summary>
    public IReadOnlyCollection<IJdbcStatementParameterMetadata> GetParameterMetadata()
    {
        return ParameterMetadataProvider.GetMetadata(ParsedStatement, Parameters);
    }

    private PreparedStatementQuery CreateQuery(ExecutionMethod method)
    {
        // The marker replacement and the definition string are recomputed on every call, so each
        // execution sees the parameter values set at that moment. The query also carries the
        // statement's lifetime.
        return new PreparedStatementQuery(LifetimeDefinition.Lifetime,
                                          method,
                                          ExecutionMode,
                                          Type,
                                          Concurrency,
                                          ParsedStatement.ReplaceMarkers(Parameters),
                                          QueryTimeout,
                                          GetParametersDefinition(Parameters),
                                          Parameters);
    }

    /// <summary>
    /// The definition text is built by the connection, not by the statement.
    /// </summary>
    private string GetParametersDefinition(IReadOnlyList<SqlServerStatementParameter> parameters)
    {
        return Connection.GetParametersDefinition(parameters);
    }

    public SqlServerStatementParameter GetParameter(int parameterIndex)
    {
        // The index is zero-based here and is passed straight to ElementAt, which throws
        // ArgumentOutOfRangeException outside 0 to Parameters.Count - 1.
        return Parameters.ElementAt(parameterIndex);
    }

    /// <summary>
    /// Takes the parsed statement and settings only; the connection, factory, executor and
    /// providers come from whoever implements the delegate.
    /// </summary>
    internal delegate SqlServerPreparedStatement Factory(RdParsedStatement rdParsedStatement,
                                                         ExecutionMode executionMode,
                                                         JdbcResultSetType resultSetType,
                                                         JdbcResultSetConcurrency concurrency,
                                                         JdbcResultSetHoldability holdability,
                                                         int maxFieldSize,
                                                         int maxRows,
                                                         int fetchSize,
                                                         FetchDirection fetchDirection,
                                                         int queryTimeout,
                                                         LifetimeDefinition lifetimeDefinition);
}
