/*
 * Remembers parameter metadata per SQL text in a plain dictionary. The first entry stored for a
 * given text wins, and later adds for the same text are ignored.
 */
namespace SqlServerDriver.Backend.Jdbc.Statements.Parameters.Retrieval.Providers.Cached.Cache;

internal class ParameterMetadataCache : IParameterMetadataCache
{
    private readonly Dictionary<string, IReadOnlyCollection<SqlServerStatementParameterMetadata>> _cache = new();

    public bool TryGet(string sql, out IReadOnlyCollection<SqlServerStatementParameterMetadata>? metadata)
    {
        if (_cache.ContainsKey(sql))
        {
            metadata = _cache[sql];
            return true;
        }

        // On a miss the out value is an empty array, not null.
        metadata = Array.Empty<SqlServerStatementParameterMetadata>();
        return false;
    }

    public void Add(string sql, IReadOnlyCollection<SqlServerStatementParameterMetadata> metadata)
    {
        if (_cache.ContainsKey(sql))
            return;

        _cache.Add(sql, metadata);
    }
}
