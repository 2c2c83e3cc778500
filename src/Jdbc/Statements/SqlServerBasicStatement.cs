/*
 * Runs SQL text that arrives with each call, rather than text fixed when the statement is created.
 * Each public method wraps the text in a StatementQuery tagged with an ExecutionMethod and with
 * the statement's current execution mode, result-set type, concurrency and timeout. It then passes
 * that query to the matching inherited method of SqlServerStatement, which uses the injected
 * executor. The constructor only forwards its settings to the base class.
 */
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Interfaces;
using JdbcDriver.Backend.Contracts.Models;
using JetBrains.Lifetimes;
using SqlServerDriver.Backend.Enums;
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Jdbc.Statements.Execution.Interfaces;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;

namespace SqlServerDriver.Backend.Jdbc.Statements;

internal class SqlServerBasicStatement : SqlServerStatement<StatementQuery>, IJdbcBasicStatement
{
    public SqlServerBasicStatement(ExecutionMode executionMode,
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
                                   IStatementExecutor<StatementQuery> executor) : base(executionMode,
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
    }

    public ExecutionResult Execute(string sql)
    {
        // The same public method name is overloaded in the base class. This call resolves to the
        // base overload that takes a StatementQuery, not to a recursive call.
        var statementQuery = CreateQuery(ExecutionMethod.Execute, sql);

        return Execute(statementQuery);
    }

    public IJdbcResultSet ExecuteQuery(string sql)
    {
        var statementQuery = CreateQuery(ExecutionMethod.Query, sql);

        return ExecuteQuery(statementQuery);
    }

    public int ExecuteUpdate(string sql)
    {
        var statementQuery = CreateQuery(ExecutionMethod.Update, sql);

        return ExecuteUpdate(statementQuery);
    }

    public ExecuteBatchResult ExecuteBatch(string[] statements)
    {
        // All statements are sent as one text joined by ";". For example, ["DELETE A", "DELETE B"]
        // becomes "DELETE A;DELETE B". An empty array gives an empty string.
        var sql = string.Join(";", statements);
        var query = CreateQuery(ExecutionMethod.Batch, sql);

        // The joined text no longer carries the statement count, so the original array length is
        // passed alongside it.
        return ExecuteBatch(query, statements.Length);
    }

    /// <summary>
    /// The mode, type, concurrency and timeout are read when each query is built, so every call
    /// uses the values current at that moment.
    /// </summary>
    private StatementQuery CreateQuery(ExecutionMethod method, string sql)
    {
        return new StatementQuery(method, ExecutionMode, Type, Concurrency, sql, QueryTimeout);
    }

    /// <summary>
    /// Omits the connection, entities factory and executor; whoever implements the delegate must
    /// supply them.
    /// </summary>
    internal delegate SqlServerBasicStatement Factory(ExecutionMode executionMode,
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
