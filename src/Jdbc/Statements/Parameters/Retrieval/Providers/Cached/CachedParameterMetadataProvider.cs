/*
 * Wraps another metadata provider with a cache keyed by SQL text. A hit returns the stored
 * collection; a miss asks the inner provider and stores its result.
 */
using SqlServerDriver.Backend.Jdbc.Statements.Parameters.Retrieval.Providers.Cached.Cache;
using SqlServerDriver.Backend.Jdbc.Statements.Parsing;

namespace SqlServerDriver.Backend.Jdbc.Statements.Parameters.Retrieval.Providers.Cached;

internal class CachedParameterMetadataProvider : IParameterMetadataProvider
{
    private readonly IParameterMetadataCache _parameterMetadataCache;
    private readonly IParameterMetadataProvider _innerProvider;

    public CachedParameterMetadataProvider(IParameterMetadataCache parameterMetadataCache,
        IParameterMetadataProvider innerProvider)
    {
        _parameterMetadataCache = parameterMetadataCache;
        _innerProvider = innerProvider;
    }

    public IReadOnlyCollection<SqlServerStatementParameterMetadata> GetMetadata(ParsedStatement parsedStatement,
        IReadOnlyList<SqlServerStatementParameter> parameters)
    {
        // The key is the SQL text alone, so on a hit the parameters passed in are ignored.
        // Metadata built from the first call's parameters is reused for every later call with the
        // same text.
        if (_parameterMetadataCache.TryGet(parsedStatement.Sql, out var cachedMetadata))
            return cachedMetadata!;

        var metadata = _innerProvider.GetMetadata(parsedStatement, parameters);
        _parameterMetadataCache.Add(parsedStatement.Sql, metadata);

        return metadata;
    }
}
