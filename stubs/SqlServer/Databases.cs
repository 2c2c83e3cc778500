// Stand-in SQL Server (not SQL Server): the server's databases, each one SQLite file shared by every session.
using System.Collections.Concurrent;
using Microsoft.Data.Sqlite;

namespace SqlServer.StandIn;

internal sealed class Databases : IDisposable
{
    /// <summary>
    /// Every database file sits in a fresh temporary directory that Dispose deletes, unlike SQL
    /// Server, whose databases outlive the server process.
    /// </summary>
    private readonly string _directory = Path.Combine(Path.GetTempPath(), "standin-sqlserver-" + Guid.NewGuid().ToString("N"));
    private readonly ConcurrentDictionary<string, int> _ids = new(StringComparer.OrdinalIgnoreCase);
    private int _nextId;
    private int _nextHandle;

    public Databases()
    {
        Directory.CreateDirectory(_directory);
        // Only master exists at first; SQL Server also starts with tempdb, model and msdb.
        Create("master");
    }

    /// <summary>Handles for prepared statements and cursors, unique across the server.</summary>
    public int NextHandle() => Interlocked.Increment(ref _nextHandle);

    public bool Exists(string name) => _ids.ContainsKey(name);

    public IEnumerable<(string name, int id)> All => _ids.OrderBy(x => x.Value).Select(x => (x.Key, x.Value));

    public bool Create(string name)
    {
        if (!_ids.TryAdd(name, Interlocked.Increment(ref _nextId)))
            return false;
        using var connection = Open(name);
        using var command = connection.CreateCommand();
        command.CommandText =
            "PRAGMA journal_mode=WAL; CREATE TABLE IF NOT EXISTS __procedures(name TEXT PRIMARY KEY COLLATE NOCASE, parameters TEXT, body TEXT)";
        command.ExecuteNonQuery();
        return true;
    }

    public SqliteConnection Open(string name)
    {
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = Path.Combine(_directory, _ids[name] + ".db"),
            Pooling = false,
            DefaultTimeout = 30
        }.ToString());
        connection.Open();
        return connection;
    }

    public void Dispose()
    {
        try
        {
            Directory.Delete(_directory, true);
        }
        catch (IOException)
        {
        }
    }
}
