using System.Data;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Exceptions;
using JdbcDriver.Backend.Contracts.Interfaces;
using JdbcDriver.Backend.Contracts.Models;
using Xunit;

namespace SqlServerDriver.Backend.Tests;

public class PreparedStatementTests : IClassFixture<StandIn>, IDisposable
{
    private readonly IJdbcConnection _connection;

    public PreparedStatementTests(StandIn standIn) => _connection = standIn.Connect();

    public void Dispose() => _connection.Close();

    [Fact]
    public void Parameters_OfSeveralTypes_GoInAndComeBack()
    {
        // Creates the table on the test's own connection; the seven columns line up one-to-one
        // with the seven '?' markers below.
        _connection.Run("CREATE TABLE goods(id int, name nvarchar(30), price decimal(10,2), added datetime2, photo varbinary(max), active bit, note nvarchar(10))");
        var insert = _connection.Prepare("INSERT INTO goods VALUES (?, ?, ?, ?, ?, ?, ?)");
        var added = new DateTime(2024, 3, 4, 5, 6, 7);
        // The seventh value is null but is still typed as NVarChar, so every parameter gets both a
        // value and a type.
        object?[] values = [42, "lamp", 19.99m, added, new byte[] { 1, 2, 3 }, true, null];
        SqlDbType[] types = [SqlDbType.Int, SqlDbType.NVarChar, SqlDbType.Decimal, SqlDbType.DateTime2, SqlDbType.VarBinary, SqlDbType.Bit, SqlDbType.NVarChar];
        for (var i = 0; i < values.Length; i++)
            insert.StatementParameters[i].SetValue(values[i], (int)types[i]);

        Assert.Equal(1, insert.ExecuteUpdate());
        var select = _connection.Prepare("SELECT id, name, price, added, photo, active, note FROM goods WHERE id = ?");
        select.StatementParameters[0].SetValue(42, (int)SqlDbType.Int);
        var row = Assert.Single(select.ExecuteQuery().Rows());

        // The decimal comes back as the string "19.99", while the datetime, bytes and bit come
        // back as DateTime, byte[] and bool, and the null column as null.
        Assert.Equal([42, "lamp", "19.99", added, new byte[] { 1, 2, 3 }, true, null], row);
    }

    [Fact]
    public void Execute_WithAParameterNotSet_FailsAsParameterIsNotSet()
    {
        var statement = _connection.Prepare("SELECT ? + ?");
        statement.StatementParameters[0].SetValue(1, (int)SqlDbType.Int);

        var error = Assert.Throws<ExpectedException>(() => statement.ExecuteQuery());

        // Only the first of the two parameters was set, and the message counts parameters from 1,
        // so StatementParameters[1] is reported as "index 2".
        Assert.Equal("Parameter with index 2 is not set", error.Message);
        // A type code of 99 is refused with the same exception type.
        Assert.Throws<ExpectedException>(() => statement.StatementParameters[1].SetValue(1, 99));
    }

    [Fact]
    public void CallableStatement_ReadsOutputParameterAndReturnValue()
    {
        _connection.Run("CREATE PROCEDURE twice @value int, @result int OUTPUT AS SET @result = @value * 2; RETURN @value + 1");
        // Passing the procedure name and true for the return value makes the first '?' the
        // return-value slot, ahead of the two procedure arguments.
        var call = _connection.CreateCallableStatement(Jdbc.Parsed("EXEC ? = twice ?, ?", new RdFullyQualifiedName("twice"), true),
            JdbcResultSetType.ForwardOnly, JdbcResultSetConcurrency.ReadOnly, _connection.Holdability, 0, 0, 100, FetchDirection.Forward, 0);
        call.StatementParameters[0].MarkAsOut((int)SqlDbType.Int);
        call.StatementParameters[1].SetValue(20, (int)SqlDbType.Int);
        call.StatementParameters[2].MarkAsOut((int)SqlDbType.Int);

        call.Execute();
        var values = call.GetParameterOutValues();

        // Input 20 gives a return value of 20 + 1 = 21 and an output of 20 * 2 = 40, and the plain
        // input parameter reads back as null.
        Assert.Equal([21, null, 40], values.Select(v => v.Plain()));
    }
}
