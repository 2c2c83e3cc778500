using System.Data;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Interfaces;
using JdbcDriver.Backend.Contracts.Models;
using Xunit;

namespace SqlServerDriver.Backend.Tests;

public class CursorTests : IClassFixture<StandIn>, IDisposable
{
    private readonly IJdbcConnection _connection;
    /// <summary>
    /// The name is "t" plus the first 8 of the Guid's 32 hex digits in "N" form, such as
    /// "t3f2a9c1b". This keeps tables from different tests apart in the shared database.
    /// </summary>
    private readonly string _table = "t" + Guid.NewGuid().ToString("N")[..8];

    public CursorTests(StandIn standIn)
    {
        _connection = standIn.Connect();
        // The DEFAULT 'none' on name is what the empty InsertRow in the updatable test relies on.
        _connection.Run($"CREATE TABLE {_table}(id int PRIMARY KEY, name nvarchar(20) DEFAULT 'none')");
        _connection.Run($"INSERT INTO {_table} VALUES (1, 'a'), (2, 'b'), (3, 'c'), (4, 'd'), (5, 'e')");
    }

    public void Dispose() => _connection.Close();

    /// <summary>
    /// Fails unless the fetch delivered exactly one row, then returns that row's first column, the
    /// id.
    /// </summary>
    private static object? One(Action<IRowsReceiver> fetch) => Assert.Single(Jdbc.Fetch(fetch))[0];

    /// <summary>
    /// With FetchSize 1 each move yields one row. The trace is: First gives 1, Last gives 5,
    /// Absolute 3 gives 3, Relative -1 gives 2 and Previous gives 1. BeforeFirst followed by Next
    /// gives 1 again, and AfterLast followed by Previous gives 5. A further Next from the last row
    /// yields no rows.
    /// </summary>
    private static void AssertScrolls(IJdbcResultSet resultSet)
    {
        var none = CancellationToken.None;
        resultSet.FetchSize = 1;

        Assert.Equal(JdbcResultSetType.ScrollInsensitive, resultSet.Type);
        Assert.Equal(5, resultSet.RowsCount);
        Assert.Equal(1, One(r => resultSet.First(r, none)));
        Assert.Equal(5, One(r => resultSet.Last(r, none)));
        Assert.Equal(3, One(r => resultSet.Absolute(r, 3, none)));
        Assert.Equal(2, One(r => resultSet.Relative(r, -1, none)));
        Assert.Equal(1, One(r => resultSet.Previous(r, none)));
        resultSet.BeforeFirst();
        Assert.Equal(1, One(r => resultSet.Next(r, none)));
        resultSet.AfterLast();
        Assert.Equal(5, One(r => resultSet.Previous(r, none)));
        Assert.Empty(Jdbc.Fetch(r => resultSet.Next(r, none)));
    }

    [Fact]
    public void ScrollInsensitiveStatement_MovesToTheRowsAsked()
    {
        var statement = _connection.Statement(JdbcResultSetType.ScrollInsensitive);

        AssertScrolls(statement.ExecuteQuery($"SELECT id, name FROM {_table} ORDER BY id"));
    }

    [Fact]
    public void ScrollInsensitivePreparedStatement_MovesToTheRowsAsked()
    {
        var statement = _connection.Prepare($"SELECT id, name FROM {_table} WHERE id > ? ORDER BY id", JdbcResultSetType.ScrollInsensitive);
        // Binds 0 as an int to the only marker, so "id > ?" matches all five rows, just as the
        // unprepared query does.
        statement.StatementParameters[0].SetValue(0, (int)SqlDbType.Int);

        AssertScrolls(statement.ExecuteQuery());
    }

    [Fact]
    public void ScrollSensitiveUpdatableResultSet_UpdatesDeletesAndInserts()
    {
        var none = CancellationToken.None;
        var statement = _connection.Statement(JdbcResultSetType.ScrollSensitive, JdbcResultSetConcurrency.Updatable);
        var resultSet = statement.ExecuteQuery($"SELECT id, name FROM {_table} ORDER BY id");
        resultSet.FetchSize = 1;
        // Builds the change for column index 1, which is name, as an NVarChar value.
        RdSetResultSetColumn Name(string value) => new(1, new RdSetValue((int)SqlDbType.NVarChar, new RdGetStringResponse(value)));

        // The trace is: at row 2 the name becomes "bee" and row 3 is deleted. Then (6, 'f') is
        // inserted, followed by a row with no columns, which gets a null id and the default name
        // 'none'. At that point Refresh returns one row of nulls, and back at row 2 it returns [2,
        // "bee"].
        Jdbc.Fetch(r => resultSet.Absolute(r, 2, none));
        resultSet.UpdateRow(new RdUpdateRowRequest(1, [Name("bee")]));
        Jdbc.Fetch(r => resultSet.Absolute(r, 3, none));
        resultSet.DeleteRow(new RdDeleteRowRequest(1));
        resultSet.InsertRow(new RdInsertRowRequest([new(0, new RdSetValue((int)SqlDbType.Int, new RdGetIntResponse(6))), Name("f")]));
        resultSet.InsertRow(new RdInsertRowRequest([]));
        var refreshed = Jdbc.Fetch(r => resultSet.Refresh(r, none));
        Jdbc.Fetch(r => resultSet.Absolute(r, 2, none));
        var updated = Jdbc.Fetch(r => resultSet.Refresh(r, none));

        Assert.Equal(JdbcResultSetConcurrency.Updatable, resultSet.Concurrency);
        Assert.Equal([null, null], Assert.Single(refreshed));
        Assert.Equal([2, "bee"], Assert.Single(updated));
        // "id IS NULL" sorts first on whether id is null, so the row that has only defaults comes
        // last.
        Assert.Equal([[1, "a"], [2, "bee"], [4, "d"], [5, "e"], [6, "f"], [null, "none"]],
            _connection.Query($"SELECT id, name FROM {_table} ORDER BY id IS NULL, id"));
    }

    /// <summary>
    /// An updatable scroll-sensitive cursor over a join is reported as ScrollInsensitive and
    /// ReadOnly. The loop checks this for both a plain statement, with the marker replaced by 0,
    /// and a prepared one.
    /// </summary>
    [Fact]
    public void UpdatableCursorOverAJoin_IsReportedAsTheServerOpenedIt()
    {
        _connection.Run($"CREATE TABLE {_table}_notes(id int PRIMARY KEY, note nvarchar(20))");
        var sql = $"SELECT a.id, b.note FROM {_table} a JOIN {_table}_notes b ON a.id = b.id WHERE a.id > ?";
        var prepared = _connection.Prepare(sql, JdbcResultSetType.ScrollSensitive, JdbcResultSetConcurrency.Updatable);
        prepared.StatementParameters[0].SetValue(0, (int)SqlDbType.Int);
        var statement = _connection.Statement(JdbcResultSetType.ScrollSensitive, JdbcResultSetConcurrency.Updatable);

        foreach (var resultSet in new[] { statement.ExecuteQuery(sql.Replace("?", "0")), prepared.ExecuteQuery() })
            Assert.Equal((JdbcResultSetType.ScrollInsensitive, JdbcResultSetConcurrency.ReadOnly), (resultSet.Type, resultSet.Concurrency));
    }

    [Fact]
    public void NonSelectThroughScrollStatement_RunsDirectly()
    {
        // The procedure first inserts row 9 and then selects its name, so executing it yields an
        // update count before the result set.
        _connection.Run($"CREATE PROCEDURE add_{_table} AS INSERT INTO {_table} VALUES (9, 'z'); SELECT name FROM {_table} WHERE id = 9");
        var statement = _connection.Statement(JdbcResultSetType.ScrollInsensitive);

        var result = statement.Execute($"EXECUTE add_{_table}");
        // The loop skips update counts until a result set appears. A negative UpdateCount with no
        // result set means no results remain, which also stops the loop.
        while (result.ResultSet is null && result.UpdateCount >= 0)
            result = statement.GetNextResult();

        Assert.Equal(["z"], result.ResultSet!.Rows().Select(r => r[0]));
    }
}
