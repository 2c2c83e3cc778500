// Example host: connects with the connection string in the first argument and runs every further argument as SQL.
using Autofac;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Exceptions;
using JdbcDriver.Backend.Contracts.Interfaces;
using JdbcDriver.Backend.Contracts.Models;
using JetBrains.Lifetimes;
using SqlServerDriver.Backend;

if (args.Length == 0)
{
    Console.WriteLine("usage: Example <connection string> [sql ...]");
    return 1;
}

var builder = new ContainerBuilder();
builder.RegisterModule<BackendModule>();
// Disposing the container when the program exits also disposes the components it created and owns.
using var container = builder.Build();
var driver = container.Resolve<IJdbcDriver>();
var converter = container.Resolve<IExceptionConverter>();

var connection = driver.Connect(args[0], new Dictionary<string, string>());
foreach (var sql in args.Skip(1))
{
    Console.WriteLine($"> {sql}");
    var statement = connection.CreateStatement(JdbcResultSetType.ForwardOnly, JdbcResultSetConcurrency.ReadOnly,
        connection.Holdability, 0, 0, 100, FetchDirection.Forward, 0);
    // The using disposes this at the end of each loop pass, which ends the InfoMessage
    // subscription made below for that statement.
    using var lifetime = new LifetimeDefinition();
    statement.InfoMessage.Advise(lifetime.Lifetime, m => Console.WriteLine($"message {m.Number} ({m.State}): {m.Message}"));
    try
    {
        // A result with neither a result set nor a non-negative update count ends the loop; any
        // other result is printed before GetNextResult moves on.
        for (var result = statement.Execute(sql); result.ResultSet is not null || result.UpdateCount >= 0; result = statement.GetNextResult())
        {
            if (result.ResultSet is { } resultSet)
                Print(resultSet);
            else
                Console.WriteLine($"{result.UpdateCount} row(s) affected");
        }
    }
    catch (Exception e)
    {
        // Exceptions that are not already a DbmsException go through the converter, and when it
        // gives null only the raw message is printed.
        var error = e as DbmsException ?? converter.AsDbmsException(e);
        Console.WriteLine(error is null ? $"error: {e.Message}" : $"error {error.ErrorCode} (SQLState {error.SqlState}): {error.Message}");
    }

    statement.Close();
}

connection.Close();
driver.Close();
return 0;

static void Print(IJdbcResultSet resultSet)
{
    Console.WriteLine(string.Join(" | ", resultSet.ColumnsMetadata.Select(c => c.ColumnLabel)));
    var receiver = new RowPrinter();
    // Count is reset before each Next call, so the loop stops at the first call that adds no rows.
    do
    {
        receiver.Count = 0;
        resultSet.Next(receiver, CancellationToken.None);
    } while (receiver.Count > 0);

    resultSet.Close();
}

internal class RowPrinter : IRowsReceiver
{
    public int Count { get; set; }

    public void Add(RdGetResultSetRow row)
    {
        Count++;
        // Each column value is read through a public property named Value found by reflection; a
        // missing property or a null value prints NULL, and Date values print as yyyy-MM-dd.
        Console.WriteLine(string.Join(" | ", row.Columns.Select(c => c.Value.GetType().GetProperty("Value")?.GetValue(c.Value) switch
        {
            null => "NULL",
            Date date => date.Value.ToString("yyyy-MM-dd"),
            var value => Convert.ToString(value)
        })));
    }

    public void Done()
    {
    }
}
