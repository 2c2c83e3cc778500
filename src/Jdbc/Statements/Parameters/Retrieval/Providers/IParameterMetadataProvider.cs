/*
 * Produces parameter metadata for a parsed statement from the statement and its current list of
 * parameters.
 */
using SqlServerDriver.Backend.Jdbc.Statements.Parsing;

namespace SqlServerDriver.Backend.Jdbc.Statements.Parameters.Retrieval.Providers;

internal interface IParameterMetadataProvider
{
    IReadOnlyCollection<SqlServerStatementParameterMetadata> GetMetadata(ParsedStatement parsedStatement,
        IReadOnlyList<SqlServerStatementParameter> parameters);
}
