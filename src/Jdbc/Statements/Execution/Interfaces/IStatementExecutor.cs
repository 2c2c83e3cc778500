/*
 * Runs a query of type TQuery and returns a reader over its results; because TQuery is
 * contravariant, an executor for a base query type also serves derived ones.
 */
using SqlServerDriver.Backend.Jdbc.Statements.Readers;

namespace SqlServerDriver.Backend.Jdbc.Statements.Execution.Interfaces;

internal interface IStatementExecutor<in TQuery>
{
    StatementExecutionResultReader Execute(TQuery query);
}
