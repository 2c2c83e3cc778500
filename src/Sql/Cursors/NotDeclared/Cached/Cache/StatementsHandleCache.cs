/*
 * Caches server statement handles by query text, so repeated prepares on one connection reuse a
 * handle. AddToCache records each key under the query's lifetime and adds a reference, and when
 * that lifetime terminates, ReleaseHandles drops the reference. Handles left with no references
 * move to a dead list and are closed together in one batch. Termination of the connection's own
 * lifetime releases everything.
 */
using System.Text;
using JetBrains.Lifetimes;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.Statements.Queries;
using SqlServerDriver.Backend.Sql.Cursors.Prepared;

namespace SqlServerDriver.Backend.Sql.Cursors.NotDeclared.Cached.Cache;

internal class StatementsHandleCache : IStatementsHandleCache
{
    private readonly SqlServerConnection _connection;
    private readonly List<StatementHandle> _deadHandles;
    private readonly Dictionary<string, StatementHandle> _handles;
    /// <summary>
    /// Lists the keys each lifetime holds a reference on; a single termination callback per
    /// lifetime releases them.
    /// </summary>
    private readonly Dictionary<Lifetime, List<string>> _handlesPerLifetime;

    public StatementsHandleCache(SqlServerConnection connection)
    {
        _connection = connection;
        _handles = new Dictionary<string, StatementHandle>();
        _deadHandles = new List<StatementHandle>();
        _handlesPerLifetime = new Dictionary<Lifetime, List<string>>();
        connection.Lifetime.OnTermination(ReleaseAllHandles);
    }

    public int? FindHandle(PreparedStatementQuery query)
    {
      var key = CreateCacheKey(query);

      if (!_handles.ContainsKey(key)) {
        return null;
      }

      // Reuse from another lifetime registers that lifetime as a holder too, so the handle stays
      // open until every holder has ended.
      if (!_handlesPerLifetime.TryGetValue(query.Lifetime, out var keys) || !keys.Contains(key))
      {
        AddToCache(query.Lifetime, key, _handles[key]);
      }
      
      return _handles[key].Id;
    }

    public void AddHandle(PreparedCursor cursor, PreparedStatementQuery query)
    {
      var key = CreateCacheKey(query);

      var handle = new StatementHandle(cursor);
      
      // AddToCache overwrites any entry already stored under the same key.
      AddToCache(query.Lifetime, key, handle);
    }
    
    private void ReleaseHandles(Lifetime lifetime)
    {
      if (!_handlesPerLifetime.ContainsKey(lifetime)) {
        return;
      }
      
      foreach (var key in _handlesPerLifetime[lifetime])
      {
        var handle = _handles[key];
        handle.RemoveReference();
        // A handle that another lifetime still references stays cached.
        if (handle.IsDangling)
        {
          _deadHandles.Add(handle);
          _handles.Remove(key);
        }
      }

      _handlesPerLifetime.Remove(lifetime);

      // While the connection lives, the close commands are sent at once; otherwise they stay in
      // the dead list.
      if (_connection.Lifetime.IsAlive)
      {
        RemoveDeadHandles();
      }
    }

    private void ReleaseAllHandles()
    {
      foreach (var (lifetime, _) in _handlesPerLifetime)
      {
        ReleaseHandles(lifetime);
      }
      
      // Sends any close commands still in the dead list.
      RemoveDeadHandles();
    }

    private void AddToCache(Lifetime lifetime, string key, StatementHandle handle)
    {
      _handles[key] = handle;

      if (!_handlesPerLifetime.ContainsKey(lifetime))
      {
        _handlesPerLifetime.Add(lifetime, new List<string>());
        // The termination callback is registered only once, on the first key for that lifetime.
        lifetime.OnTermination(() => ReleaseHandles(lifetime));
      }
      
      _handlesPerLifetime[lifetime].Add(key);
      handle.AddReference();
    }
    
    private static string CreateCacheKey(PreparedStatementQuery query)
    {
      var builder = new StringBuilder();
      // Example: a server-cursor query "select @p" with definition "@p int" gives the key "Yselect
      // @p@p int", while the same SQL without a server cursor gets a key starting with N.
      builder.Append(query.ShouldUseServerCursor() ? 'Y' : 'N');
      builder.Append(query.Sql);
      builder.Append(query.ParametersDefinition);
      
      return builder.ToString();
    }
    
    private void RemoveDeadHandles()
    {
      if (_deadHandles.Count == 0) return;
      
      var sb = new StringBuilder();

      foreach (var handle in _deadHandles)
      {
        sb.Append(handle.CloseCommand);
      }

      // All close commands are concatenated into one text batch and sent in a single round trip.
      using var closeCommand = _connection.CreateNonQueryCommand(System.Data.CommandType.Text, sb.ToString());
      closeCommand.Execute();

      // The list is cleared only after Execute returns, so if Execute throws, the handles remain
      // listed.
      _deadHandles.Clear();
    }
}
