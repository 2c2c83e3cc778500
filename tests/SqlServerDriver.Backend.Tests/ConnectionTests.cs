using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using Microsoft.Data.SqlClient;
using Xunit;

namespace SqlServerDriver.Backend.Tests;

/// <summary>
/// xUnit builds one StandIn for the whole class, so a table or database made by one test is still
/// there for the next. The tests therefore avoid reusing names such as ledger, steps or sales.
/// </summary>
public class ConnectionTests(StandIn standIn) : IClassFixture<StandIn>
{
    [Fact]
    public void Connect_GivesValidReadyConnection_ThatCloseEnds()
    {
        var connection = standIn.Connect();

        Assert.True(connection.IsValid());
        Assert.Equal(RdConnectionState.Ready, connection.State);
        Assert.Equal("master", connection.Catalog);

        connection.Close();
        Assert.False(connection.IsValid());
        Assert.Equal(RdConnectionState.Unconnected, connection.State);
    }

    [Fact]
    public void DriverClose_ClosesItsConnections()
    {
        using var own = new StandIn();
        var connection = own.Connect();

        own.Driver.Close();

        Assert.Equal(RdConnectionState.Unconnected, connection.State);
    }

    [Fact]
    public void Connect_ToUnknownDatabase_FailsWithLoginError()
    {
        var error = Assert.Throws<SqlException>(() => standIn.Driver.Connect(standIn.Url("nowhere"),
            new Dictionary<string, string> { ["ConnectRetryCount"] = "0" }));

        Assert.Equal(4060, error.Number);
    }

    [Fact]
    public void ChangeCatalog_SwitchesToTheSecondDatabase()
    {
        var connection = standIn.Connect();
        connection.Run("CREATE DATABASE sales");

        connection.ChangeCatalog("sales");
        connection.Run("CREATE TABLE orders(id int); INSERT INTO orders VALUES (7)");

        Assert.Equal("sales", connection.Catalog);
        // Query returns each row as an object array, and Assert.Single checks that there is
        // exactly one row before its first column is compared with 7.
        Assert.Equal(7, Assert.Single(connection.Query("SELECT id FROM orders"))[0]);
        connection.ChangeCatalog("master");
        // The orders table exists only in sales, so once the catalog is master again the same
        // SELECT must fail. ThrowsAny leaves the exact exception type open.
        Assert.ThrowsAny<Exception>(() => connection.Query("SELECT id FROM orders"));
        connection.Close();
    }

    [Fact]
    public void ManualCommit_RollbackUndoesAndCommitKeeps()
    {
        var connection = standIn.Connect();
        connection.Run("CREATE TABLE ledger(id int)");
        connection.ChangeAutoCommitMode(false);
        Assert.False(connection.IsAutoCommitMode);

        // The trace is: row 1 is inserted and then rolled back, then row 2 is inserted and
        // committed, so the table ends with only [2].
        connection.Run("INSERT INTO ledger VALUES (1)");
        connection.RollbackTransaction();
        connection.Run("INSERT INTO ledger VALUES (2)");
        connection.CommitTransaction();
        connection.ChangeAutoCommitMode(true);

        Assert.Equal([2], connection.Query("SELECT id FROM ledger").Select(r => r[0]));
        connection.Close();
    }

    [Fact]
    public void RollbackToSavepoint_UndoesOnlyWhatCameAfterIt()
    {
        var connection = standIn.Connect();
        connection.Run("CREATE TABLE steps(id int)");
        connection.ChangeAutoCommitMode(false);

        // Row 1 comes before the savepoint "half" and row 2 after it. Rolling back to "half" drops
        // only row 2, and the commit keeps row 1.
        connection.Run("INSERT INTO steps VALUES (1)");
        connection.SetSavepoint("half");
        connection.Run("INSERT INTO steps VALUES (2)");
        connection.RollbackTransaction("half");
        connection.CommitTransaction();

        Assert.Equal([1], connection.Query("SELECT id FROM steps").Select(r => r[0]));
        connection.Close();
    }

    [Fact]
    public void IsolationHoldabilityAndSchema_AreSetAndRead()
    {
        var connection = standIn.Connect();
        // A fresh connection reports ReadCommitted before anything is changed.
        Assert.Equal(JdbcTransactionIsolation.ReadCommitted, connection.IsolationLevel);

        connection.ChangeTransactionIsolationLevel(JdbcTransactionIsolation.Serializable);
        connection.ChangeResultSetHoldability(JdbcResultSetHoldability.HoldCursorsOverCommit);

        Assert.Equal(JdbcTransactionIsolation.Serializable, connection.IsolationLevel);
        Assert.Equal(JdbcResultSetHoldability.HoldCursorsOverCommit, connection.Holdability);
        Assert.Equal("dbo", connection.GetSchema());
        connection.Close();
    }
}
