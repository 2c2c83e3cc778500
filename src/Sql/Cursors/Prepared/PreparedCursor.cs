/*
 * Base for cursors bound to a server-side prepared statement handle: subclasses supply execution
 * and the close command text, and share a helper that copies results back into statement
 * parameters.
 */
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Jdbc.Statements.Parameters;
using SqlServerDriver.Backend.Sql.Cursors.Open;
using SqlServerDriver.Backend.Sql.SqlReader;

namespace SqlServerDriver.Backend.Sql.Cursors.Prepared;

internal abstract class PreparedCursor
{
    public abstract int StatementHandle { get; }

    public abstract string GetCloseCommand();

    public abstract OpenCursor Execute();

    /// <summary>
    /// Pairs the two lists by index, so sqlParameters must be at least as long as
    /// statementParameters and in the same order; Register is called for every parameter.
    /// </summary>
    protected static void SetOutParameterValues(
        IReadOnlyList<SqlServerStatementParameter> statementParameters,
        SqlParameter[] sqlParameters,
        StatementsReader statementsReader)
    {
        for (var i = 0; i < statementParameters.Count; i++)
        {
            var statementParameter = statementParameters[i];
            var sqlParameter = sqlParameters[i];
            statementParameter.Register(statementsReader, sqlParameter);
        }
    }
}
