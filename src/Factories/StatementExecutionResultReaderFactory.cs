/*
 * Maps a statement query's execution method to the reader that interprets the open cursor's
 * results. The factory keeps no state and builds a new reader on every call.
 */
using System;
using SqlServerDriver.Backend.Enums;
using SqlServerDriver.Backend.Sql.Cursors.Open;
using SqlServerDriver.Backend.Jdbc.Statements.Readers;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;
using SqlServerDriver.Backend.Factories.Interfaces;

namespace SqlServerDriver.Backend.Factories;

internal class StatementExecutionResultReaderFactory : IStatementExecutionResultReaderFactory
{
    public StatementExecutionResultReader GetStatementResultReader(StatementQuery statementQuery, OpenCursor cursor)
    {
        switch (statementQuery.ExecutionMethod)
        {
            case ExecutionMethod.Execute:
                return new ExecuteOperationResultReader(cursor);
            case ExecutionMethod.Query:
                return new QueryOperationResultReader(cursor);
            case ExecutionMethod.Update:
                return new UpdateOperationResultReader(cursor);
            case ExecutionMethod.Batch:
                return new BatchOperationResultReader(cursor);
            default:
                // Any other value, including an integer cast to the enum that names no member,
                // throws ArgumentOutOfRangeException with the parameter name "ExecutionMethod".
                throw new ArgumentOutOfRangeException(nameof(statementQuery.ExecutionMethod),
                    statementQuery.ExecutionMethod,
                    null);
        }
    }
}
