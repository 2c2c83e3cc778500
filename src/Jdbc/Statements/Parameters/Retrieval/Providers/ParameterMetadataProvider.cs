/*
 * Chooses how parameter metadata is obtained. Procedure calls go to the stored-procedure
 * retriever, which gets only the parsed statement. Other statements go to the statement retriever,
 * which also receives the bound parameters.
 */
using SqlServerDriver.Backend.Jdbc.Statements.Parsing;

namespace SqlServerDriver.Backend.Jdbc.Statements.Parameters.Retrieval.Providers;

internal class ParameterMetadataProvider : IParameterMetadataProvider
{
    private readonly StatementParamsRetriever _statementParamsRetriever;
    private readonly StoredProcedureParamsRetriever _storedProcedureParamsRetriever;

    public ParameterMetadataProvider(
        StatementParamsRetriever statementParamsRetriever,
        StoredProcedureParamsRetriever storedProcedureParamsRetriever)
    {
        _statementParamsRetriever = statementParamsRetriever;
        _storedProcedureParamsRetriever = storedProcedureParamsRetriever;
    }

    public IReadOnlyCollection<SqlServerStatementParameterMetadata> GetMetadata(ParsedStatement parsedStatement,
        IReadOnlyList<SqlServerStatementParameter> parameters)
    {
        if (!parsedStatement.IsProcedure())
            return _statementParamsRetriever.GetParamsMetadata(parsedStatement, parameters);
        return _storedProcedureParamsRetriever.GetParamsMetadata(parsedStatement);
    }
}
