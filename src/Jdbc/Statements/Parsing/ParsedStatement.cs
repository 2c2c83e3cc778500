/*
 * Wraps an RdParsedStatement and rewrites its native SQL so each parameter marker becomes a named
 * @P<n> placeholder. ParameterPositions gives the character index of each marker in Sql;
 * ReplaceMarkers walks them in order, copying the text between markers and appending OUT for
 * output parameters.
 */
using SqlServerDriver.Backend.Jdbc.Statements.Parameters;
using JdbcDriver.Backend.Contracts.Models;
using System.Collections.Generic;
using System.Text;

namespace SqlServerDriver.Backend.Jdbc.Statements.Parsing;

internal class ParsedStatement
{
    private readonly RdParsedStatement _rdParsedStatement;

    public ParsedStatement(RdParsedStatement rdParsedStatement)
    {
        _rdParsedStatement = rdParsedStatement;
    }

    public string Sql => _rdParsedStatement.NativeSql;
    public RdFullyQualifiedName? ProcedureFullName => _rdParsedStatement.ProcedureName;
    public bool HasReturnValue => _rdParsedStatement.HasReturnValue;
    public IReadOnlyList<int> ParameterPositions => _rdParsedStatement.ParameterPositions;

    /// <summary>
    /// A statement counts as a procedure call exactly when parsing produced a procedure name.
    /// </summary>
    public bool IsProcedure()
    {
        return ProcedureFullName is not null;
    }

    public string ReplaceMarkers(
        IReadOnlyList<SqlServerStatementParameter>? parameters)
    {
        return ReplaceMarkers(Sql, HasReturnValue, ParameterPositions, parameters);
    }

    private static string ReplaceMarkers(
        string sql,
        bool hasReturnValue,
        IReadOnlyList<int> parametersPositions,
        IReadOnlyList<SqlServerStatementParameter>? parameters)
    {
        var result = new StringBuilder();

        var index = 0;
        if (parameters is not null)
            for (var i = 0; i < parameters.Count; i++)
            {
                var parameter = parameters[i];
                // Parameter i is paired with position i; positions must ascend and there must be
                // at least as many as there are parameters.
                while (index < parametersPositions[i])
                    result.Append(sql[index++]);

                result.Append("@P");
                result.Append(i);
                if (parameter.ExpectsOutputValue())
                {
                    // When the statement has a return value, @P0 gets no OUT suffix while later
                    // output parameters do; without a return value every output parameter gets
                    // OUT.
                    if (!hasReturnValue || i >= 1)
                        result.Append(" OUT");
                }

                // Skips the one-character marker so it is not copied into the result, e.g. "a = ?"
                // becomes "a = @P0".
                index++;
            }

        // Copies the tail after the last marker, or the whole SQL when parameters is null.
        while (index < sql.Length)
            result.Append(sql[index++]);

        return result.ToString();
    }
}
