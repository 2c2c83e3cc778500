using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Exceptions;
using JdbcDriver.Backend.Contracts.Interfaces;
using JdbcDriver.Backend.Contracts.Models;
using JetBrains.Lifetimes;
using Microsoft.Data.SqlClient;
using Xunit;

namespace SqlServerDriver.Backend.Tests;

public class StatementTests : IClassFixture<StandIn>, IDisposable
{
    private readonly IJdbcConnection _connection;

    public StatementTests(StandIn standIn)
    {
        StandIn = standIn;
        _connection = standIn.Connect();
    }

    private StandIn StandIn { get; }

    public void Dispose() => _connection.Close();

    private string Table(string columns)
    {
        // The name is "t" followed by the first 8 hex characters of a new GUID.
        var name = "t" + Guid.NewGuid().ToString("N")[..8];
        _connection.Run($"CREATE TABLE {name}({columns})");
        return name;
    }

    [Fact]
    public void Execute_AnswersResultSetsAndUpdateCounts()
    {
        var table = Table("id int, name nvarchar(20)");
        var statement = _connection.Statement();

        // Both commands run on the same statement object, and the insert's result is still checked
        // after the select has executed.
        var insert = statement.Execute($"INSERT INTO {table} VALUES (1, 'a'), (2, 'b')");
        var select = statement.Execute($"SELECT name FROM {table} ORDER BY id");

        // Inserting two rows gives an update count of 2 and no result set.
        Assert.Equal(2, insert.UpdateCount);
        Assert.Null(insert.ResultSet);
        Assert.Equal(["a", "b"], select.ResultSet!.Rows().Select(r => r[0]));
        Assert.Equal(1, statement.ExecuteUpdate($"DELETE FROM {table} WHERE id = 1"));
        Assert.Equal(["b"], statement.ExecuteQuery($"SELECT name FROM {table}").Rows().Select(r => r[0]));
    }

    [Fact]
    public void ExecuteBatch_AnswersTheCountOfEachStatement()
    {
        var table = Table("id int");
        var statement = _connection.Statement();

        // The counts are 1 and 2 for the inserts, then 3 for the delete, which removes all three
        // rows.
        var result = statement.ExecuteBatch([$"INSERT INTO {table} VALUES (1)", $"INSERT INTO {table} VALUES (2), (3)", $"DELETE FROM {table}"]);

        Assert.Equal([1, 2, 3], result.UpdateCounts);
        Assert.Null(result.Error);
    }

    [Fact]
    public void ExecuteBatch_WithAFailingStatement_CountsTheOthersAndKeepsTheError()
    {
        var table = Table("id int");
        var statement = _connection.Statement();

        var result = statement.ExecuteBatch([$"INSERT INTO {table} VALUES (1)", "INSERT INTO nowhere VALUES (2)", $"INSERT INTO {table} VALUES (3)"]);

        // The failing middle statement is counted as -3 (the JDBC EXECUTE_FAILED value), while the
        // statements after it still run. The error kept carries SqlState S0002.
        Assert.Equal([1, -3, 1], result.UpdateCounts);
        Assert.Equal("S0002", Assert.IsType<DbmsException>(result.Error).SqlState);
    }

    [Fact]
    public void GetNextResult_WalksSeveralResultsAndMessagesArriveAsInfoMessage()
    {
        var table = Table("id int");
        var statement = _connection.Statement();
        var messages = new List<ServerInformationMessage>();
        using var lifetime = new LifetimeDefinition();
        // Messages are collected only while the lifetime lives; the using statement ends the
        // subscription at the end of the test.
        statement.InfoMessage.Advise(lifetime.Lifetime, messages.Add);

        // The PRINT arrives as an info message rather than as a result, so the results are the
        // insert count followed by the select.
        var first = statement.Execute($"INSERT INTO {table} VALUES (5); PRINT 'halfway'; SELECT id FROM {table}");
        var second = statement.GetNextResult().ResultSet!.Rows();
        var end = statement.GetNextResult();

        Assert.Equal(1, first.UpdateCount);
        Assert.Equal([5], second.Select(r => r[0]));
        // Past the last result, an update count of -1 and a null result set mark the end.
        Assert.Equal(-1, end.UpdateCount);
        Assert.Null(end.ResultSet);
        Assert.Equal("halfway", Assert.Single(messages).Message);
    }

    [Fact]
    public void MaxRowsAndMaxFieldSize_CutWhatComesBack()
    {
        var table = Table("id int, body nvarchar(max)");
        _connection.Run($"INSERT INTO {table} VALUES (1, 'abcdefghij'), (2, 'x'), (3, 'y')");
        var statement = _connection.Statement();
        // MaxRows 2 keeps 2 of the 3 rows. MaxFieldSize 8 cuts 'abcdefghij', stored as nvarchar at
        // 2 bytes per character, down to the 4 characters "abcd".
        statement.MaxRows = 2;
        statement.MaxFieldSize = 8;

        var rows = statement.ExecuteQuery($"SELECT id, body FROM {table} ORDER BY id").Rows();

        Assert.Equal(2, rows.Count);
        Assert.Equal("abcd", rows[0][1]);
    }

    [Fact]
    public void ResultSet_DrainedByTheNextCommand_StillReadsEveryType()
    {
        var table = Table("d date, t time, s nvarchar(10), b tinyint, g uniqueidentifier, m decimal(6,2), f float");
        var id = Guid.NewGuid();
        _connection.Run($"INSERT INTO {table} VALUES ('2024-02-29', '10:20:30', 'text', 7, '{id}', 12.5, 0.25)");
        var first = _connection.Statement().ExecuteQuery($"SELECT d, t, s, b, g, m, f FROM {table}");

        // A second command runs on the same connection before the first result set is read at all.
        _connection.Statement().ExecuteQuery("SELECT 1").Rows();
        var row = Assert.Single(first.Rows());

        // Decimal 12.5 in a decimal(6,2) column comes back as the string "12.50". Date, time and
        // tinyint come back as DateTime, TimeSpan and byte.
        Assert.Equal([new DateTime(2024, 2, 29), new TimeSpan(10, 20, 30), "text", (byte)7, id, "12.50", 0.25], row);
    }

    [Fact]
    public void ColumnMetadata_OfDateAndTimeTypes_GivesTheLengthOfTheirFormat()
    {
        var columns = _connection.Statement().ExecuteQuery("SELECT cast('2024-01-02 03:04:05.1234567' as datetime2(7)) AS a, " +
            "cast('03:04:05' as time(0)) AS b, cast('2024-01-02 03:04:05.123 +01:00' as datetimeoffset(3)) AS c").ColumnsMetadata;

        // Each size is the length of the type's text form: datetime2(7) is 10 + 1 + 8 + 1 + 7 =
        // 27, time(0) is "hh:mm:ss" = 8, and datetimeoffset(3) is 10 + 1 + 8 + 1 + 3 + 1 + 6 = 30.
        Assert.Equal([27, 8, 30], columns.Select(c => c.Precision));
        Assert.Equal([27, 8, 30], columns.Select(c => (int?)c.DisplaySize));
    }

    [Fact]
    public void ColumnMetadata_OfIntegerTypes_GivesTheirDigitsAndSign()
    {
        var columns = _connection.Statement().ExecuteQuery("SELECT cast(1 as bigint) AS a, cast(1 as int) AS b, " +
            "cast(1 as smallint) AS c, cast(1 as tinyint) AS d").ColumnsMetadata;

        // The size is the digits plus one for a sign: bigint 19 + 1 = 20, int 10 + 1 = 11 and
        // smallint 5 + 1 = 6. Tinyint has 3 digits and no sign.
        Assert.Equal([20, 11, 6, 3], columns.Select(c => c.DisplaySize));
    }

    [Fact]
    public void Statement_WithOtherHoldabilityThanTheConnection_IsRefused()
    {
        // The test expects HoldCursorsOverCommit to differ from the connection's holdability;
        // every other argument matches Jdbc.Statement.
        var error = Assert.ThrowsAny<Exception>(() => _connection.CreateStatement(JdbcResultSetType.ForwardOnly,
            JdbcResultSetConcurrency.ReadOnly, JdbcResultSetHoldability.HoldCursorsOverCommit, 0, 0, 100, FetchDirection.Forward, 0));

        // the container that builds the statement wraps the refusal
        Assert.IsType<ExpectedException>(error.GetBaseException());
        Assert.Contains("holdability", error.GetBaseException().Message);
    }

    [Fact]
    public void ExecuteUpdateOfASelectAndExecuteQueryOfAnUpdate_FailAsTheWrongKindOfResult()
    {
        var table = Table("id int");
        var statement = _connection.Statement();

        // The kind of result is checked against the method called, so each mismatch throws
        // ExpectedException.
        var update = Assert.Throws<ExpectedException>(() => statement.ExecuteUpdate("SELECT 1"));
        var query = Assert.Throws<ExpectedException>(() => statement.ExecuteQuery($"INSERT INTO {table} VALUES (1)"));

        Assert.Equal("Result Set was created from Update operation", update.Message);
        Assert.Equal("No Result Set was created from Query operation", query.Message);
    }

    [Fact]
    public void SyntaxError_ConvertsToSqlState42000()
    {
        var statement = _connection.Statement();

        // This error may surface either as a DbmsException or as something that still needs the
        // converter, and the check below handles both.
        var first = Assert.ThrowsAny<Exception>(() => statement.Execute("SELEC 1"));
        // Only the second command in the batch fails, so its error surfaces on moving to the next
        // result, as a raw SqlException.
        statement.Execute("SELECT 1; SELEC 2");
        var later = Assert.Throws<SqlException>(() => statement.GetNextResult());

        Assert.Equal("42000", (first as DbmsException ?? StandIn.Converter.AsDbmsException(first))!.SqlState);
        Assert.Equal("42000", StandIn.Converter.AsDbmsException(later)!.SqlState);
        Assert.Equal(102, later.Number);
    }

    [Fact]
    public void Cancel_FromAnotherThread_EndsARunningStatement()
    {
        var statement = _connection.Statement();
        var started = DateTime.UtcNow;

        // The cancel comes from another thread after 500 ms, while Execute is blocked on a
        // 20-second WAITFOR.
        var cancel = Task.Run(async () =>
        {
            await Task.Delay(500);
            statement.Cancel();
        });
        Assert.ThrowsAny<Exception>(() => statement.Execute("WAITFOR DELAY '00:00:20'"));
        cancel.Wait();

        // Finishing in under 10 seconds shows the wait ended early, and the connection must still
        // answer a query afterwards.
        Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(10));
        Assert.Equal([1], _connection.Query("SELECT 1").Select(r => r[0]));
    }

    [Fact]
    public void QueryTimeout_EndsARunningStatement()
    {
        var statement = _connection.Statement();
        // A one-second timeout against a 20-second wait, so the execution must end in a timeout
        // error.
        statement.QueryTimeout = 1;
        var started = DateTime.UtcNow;

        var error = Assert.Throws<SqlException>(() => statement.Execute("WAITFOR DELAY '00:00:20'"));

        Assert.Contains("timeout", error.Message, StringComparison.OrdinalIgnoreCase);
        Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(10));
    }
}
