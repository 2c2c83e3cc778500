/*
 * Parameter metadata cached per SQL text in the Try pattern: TryGet reports a hit and gives the
 * stored collection, and Add stores one.
 */
namespace SqlServerDriver.Backend.Jdbc.Statements.Parameters.Retrieval.Providers.Cached.Cache;

internal interface IParameterMetadataCache
{
    bool TryGet(string sql, out IReadOnlyCollection<SqlServerStatementParameterMetadata>? metadata);

    void Add(string sql, IReadOnlyCollection<SqlServerStatementParameterMetadata> metadata);
}
