/*
 * Extends the prepared statement with a way to read output parameter values. Parsing, parameter
 * creation and execution are inherited unchanged. GetParameterOutValues walks the inherited
 * Parameters list in order. It produces one entry per parameter: null where no output is expected,
 * otherwise the parameter's out value converted to an RdGetValueResponse using the type code that
 * comes with it.
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Interfaces;
using JdbcDriver.Backend.Contracts.Models;
using JdbcDriver.Backend.Contracts.Translators;
using JetBrains.Lifetimes;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Jdbc.Statements.Execution.Interfaces;
using SqlServerDriver.Backend.Jdbc.Statements.Parameters.Retrieval.Providers;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;

namespace SqlServerDriver.Backend.Jdbc.Statements;

internal class SqlServerCallableStatement : SqlServerPreparedStatement, IJdbcCallableStatement
{
    public SqlServerCallableStatement(RdParsedStatement rdParsedStatement,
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
        : base(rdParsedStatement,
               executionMode,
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
               executor,
               valueGetterProvider,
               parameterMetadataProvider)
    {
    }

    /// <summary>
    /// Position i of the result matches parameter i, so the list length always equals the parameter
    /// count. For example, three parameters where only the second expects output give [null,
    /// response, null].
    /// </summary>
    public List<RdGetValueResponse?> GetParameterOutValues()
    {
        var result = new List<RdGetValueResponse?>();

        foreach (var parameter in Parameters)
        {
            if (!parameter.ExpectsOutputValue())
            {
                // A null placeholder keeps later entries aligned with their parameter positions.
                result.Add(null);
                continue;
            }

            (object value, int type) = parameter.GetOutValue();

            // The conversion uses the type code returned together with the value, so the same raw
            // value can map to different response kinds.
            result.Add(value.ToResponse(type));
        }

        return result;
    }

    internal delegate SqlServerCallableStatement Factory(RdParsedStatement rdParsedStatement,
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
