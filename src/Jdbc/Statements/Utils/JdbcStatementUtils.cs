/*
 * Converts statement parameters into SqlClient parameters named by 0-based position, @P0, @P1 and
 * so on, the same names ParsedStatement writes into the SQL text.
 */
using SqlServerDriver.Backend.Exceptions.Utils;
using SqlServerDriver.Backend.Jdbc.Statements.Parameters;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace SqlServerDriver.Backend.Jdbc.Statements.Utils;

internal static class JdbcStatementUtils
{
    public static SqlParameter[] ToSqlParameters(
        this IReadOnlyList<SqlServerStatementParameter> statementParameters)
    {
        var sqlParameters = new SqlParameter[statementParameters.Count];
        for (var i = 0; i < statementParameters.Count; i++)
        {
            var statementParameter = statementParameters[i];
            var sqlParameter = new SqlParameter();
            // An output parameter that also has an input value becomes InputOutput, typed by the
            // input type; without one it becomes Output, typed by OutputType.
            if (statementParameter.OutputType is not null)
            {
                if (statementParameter.InputValue is not null)
                {
                    // A null value is sent as DBNull.Value.
                    sqlParameter.Value = statementParameter.InputValue.Value ?? DBNull.Value;
                    sqlParameter.SqlDbType = statementParameter.InputValue.Type;
                    sqlParameter.Direction = ParameterDirection.InputOutput;
                }
                else
                {
                    sqlParameter.Direction = ParameterDirection.Output;
                    sqlParameter.SqlDbType = statementParameter.OutputType.Value;
                }

                // The size is set to int.MaxValue for output and input-output parameters;
                // input-only parameters keep the default size.
                sqlParameter.Size = int.MaxValue;
            }
            else
            {
                // An input-only parameter without a value throws with its 1-based index, e.g. the
                // third parameter reports 3.
                if (statementParameter.InputValue is null)
                    throw ExpectedExceptionFactory.ParameterIsNotSet(i + 1);

                sqlParameter.Value = statementParameter.InputValue.Value ?? DBNull.Value;
                sqlParameter.SqlDbType = statementParameter.InputValue.Type;
            }

            // The name uses the 0-based index, unlike the 1-based index in the error above.
            sqlParameter.ParameterName = $"@P{i}";

            sqlParameters[i] = sqlParameter;
        }

        return sqlParameters;
    }
}
