/*
 * Wraps a PreparedCursor and counts how many holders use its statement handle. The cache adds and
 * removes references, and once the count is zero IsDangling tells the cache to close the handle
 * with CloseCommand.
 */
using SqlServerDriver.Backend.Sql.Cursors.Prepared;

namespace SqlServerDriver.Backend.Sql.Cursors.NotDeclared.Cached.Cache;

internal class StatementHandle
{
    private readonly PreparedCursor _cursor;

    private int _references;

    public StatementHandle(PreparedCursor cursor)
    {
        _cursor = cursor;
    }

    public int Id => _cursor.StatementHandle;

    public string CloseCommand => _cursor.GetCloseCommand();

    public bool IsDangling => _references == 0;

    public void AddReference()
    {
        _references++;
    }

    public void RemoveReference()
    {
        _references--;
    }
}
