/*
 * Wraps another NotDeclaredCursor and adds statement handle reuse for prepared queries. Prepare
 * asks the cache first: on a hit, it passes the cached handle to the inner cursor's handle-taking
 * Prepare; on a miss, it prepares normally and stores the new cursor. Open and the handle-taking
 * Prepare pass straight through.
 */
using SqlServerDriver.Backend.Jdbc.Statements.Queries;
using SqlServerDriver.Backend.Sql.Cursors.NotDeclared.Cached.Cache;
using SqlServerDriver.Backend.Sql.Cursors.Open;
using SqlServerDriver.Backend.Sql.Cursors.Prepared;

namespace SqlServerDriver.Backend.Sql.Cursors.NotDeclared.Cached;

internal class CachedNotDeclaredCursor : NotDeclaredCursor
{
    private readonly NotDeclaredCursor _innerCursor;
    private readonly IStatementsHandleCache _cache;

    public CachedNotDeclaredCursor(NotDeclaredCursor innerCursor, IStatementsHandleCache cache)
    {
        _innerCursor = innerCursor;
        _cache = cache;
    }
    
    public override OpenCursor Open(StatementQuery query)
    {
        // The cache only accepts prepared queries, so Open goes directly to the inner cursor.
        return _innerCursor.Open(query);
    }

    public override PreparedCursor Prepare(PreparedStatementQuery query)
    {
        var cachedHandle = _cache.FindHandle(query);
        
        if (cachedHandle is not null)
        {
            return _innerCursor.Prepare(query, cachedHandle.Value);
        }
        
        var cursor = _innerCursor.Prepare(query);
        _cache.AddHandle(cursor, query);
        return cursor;
    }

    internal override PreparedCursor Prepare(PreparedStatementQuery query, int statementHandle)
    {
        return _innerCursor.Prepare(query, statementHandle);
    }
    
    public delegate CachedNotDeclaredCursor Factory(NotDeclaredCursor innerCursor);
}
