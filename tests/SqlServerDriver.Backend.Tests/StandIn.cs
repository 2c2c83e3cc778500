/*
 * Starts an in-process TDS server and builds an Autofac container from BackendModule, then
 * resolves the driver from the container the way a host would. Test classes share one instance as
 * a class fixture, and it is torn down in the reverse order. The Jdbc extensions wrap the driver's
 * many-argument factory methods with fixed arguments and the connection's own holdability. They
 * also build parsed statements by locating every '?' and drain result sets into lists of plain CLR
 * values.
 */
using System.Data;
using Autofac;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Exceptions;
using JdbcDriver.Backend.Contracts.Interfaces;
using JdbcDriver.Backend.Contracts.Models;
using SqlServer.StandIn;

namespace SqlServerDriver.Backend.Tests;

/// <summary>The stand-in SQL Server on a free port, and the driver as a host resolves it.</summary>
public sealed class StandIn : IDisposable
{
    private readonly TdsServer _server = new();
    private readonly IContainer _container;

    public StandIn()
    {
        // The server is started before any connection is made, and Url later reads its Port.
        _server.Start();
        var builder = new ContainerBuilder();
        builder.RegisterModule<BackendModule>();
        _container = builder.Build();
        Driver = _container.Resolve<IJdbcDriver>();
    }

    public IJdbcDriver Driver { get; }

    /// <summary>
    /// Resolved from the container on each access rather than being held in a field.
    /// </summary>
    public IExceptionConverter Converter => _container.Resolve<IExceptionConverter>();

    /// <summary>
    /// The credentials are fixed, and the database defaults to master.
    /// </summary>
    public string Url(string database = "master") =>
        $"Server=127.0.0.1,{_server.Port};User ID=tester;Password=secret;Initial Catalog={database}";

    /// <summary>
    /// No extra connection properties are passed, only the connection string.
    /// </summary>
    public IJdbcConnection Connect(string database = "master") => Driver.Connect(Url(database), new Dictionary<string, string>());

    /// <summary>
    /// Teardown runs in the reverse order of setup: the driver is closed first, then the container,
    /// and the server last.
    /// </summary>
    public void Dispose()
    {
        Driver.Close();
        _container.Dispose();
        _server.Dispose();
    }
}

public static class Jdbc
{
    /// <summary>
    /// Passes the connection's own Holdability, because a statement with a different holdability is
    /// refused.
    /// </summary>
    public static IJdbcBasicStatement Statement(this IJdbcConnection connection,
        JdbcResultSetType type = JdbcResultSetType.ForwardOnly,
        JdbcResultSetConcurrency concurrency = JdbcResultSetConcurrency.ReadOnly) =>
        connection.CreateStatement(type, concurrency, connection.Holdability, 0, 0, 100, FetchDirection.Forward, 0);

    /// <summary>A statement as the front end parses it: every '?' is a parameter marker.</summary>
    public static RdParsedStatement Parsed(string sql, RdFullyQualifiedName? procedure = null, bool hasReturnValue = false) =>
        new(sql, sql.Select((c, i) => (c, i)).Where(x => x.c == '?').Select(x => x.i).ToList(), procedure, hasReturnValue);

    /// <summary>
    /// The marker positions are the index of each '?' character in sql. For example, "SELECT ? + ?"
    /// gives positions 7 and 11.
    /// </summary>
    public static IJdbcPreparedStatement Prepare(this IJdbcConnection connection, string sql,
        JdbcResultSetType type = JdbcResultSetType.ForwardOnly,
        JdbcResultSetConcurrency concurrency = JdbcResultSetConcurrency.ReadOnly) =>
        connection.CreatePreparedStatement(Parsed(sql), type, concurrency, connection.Holdability, 0, 0, 100,
            FetchDirection.Forward, 0);

    /// <summary>
    /// The statement is closed right after execution, and whatever result it produced is discarded.
    /// </summary>
    public static void Run(this IJdbcConnection connection, string sql)
    {
        var statement = connection.Statement();
        statement.Execute(sql);
        statement.Close();
    }

    /// <summary>
    /// Null and RdNullResponse both map to null, and a date response unwraps its nested Value. Any
    /// other response type has its public Value property read by reflection, so a type without one
    /// throws.
    /// </summary>
    public static object? Plain(this RdGetValueResponse? response) => response switch
    {
        null or RdNullResponse => null,
        RdGetDateResponse date => date.Value?.Value,
        _ => response.GetType().GetProperty("Value")!.GetValue(response)
    };

    /// <summary>The rows one fetch answers, as plain values.</summary>
    public static List<object?[]> Fetch(Action<IRowsReceiver> fetch)
    {
        // Rows are read as soon as fetch returns, so only rows delivered during that call are
        // included.
        var receiver = new Receiver();
        fetch(receiver);
        return receiver.Rows;
    }

    public static List<object?[]> Rows(this IJdbcResultSet resultSet)
    {
        var rows = new List<object?[]>();
        List<object?[]> batch;
        // Calls Next repeatedly until a fetch delivers zero rows; that empty batch is what ends
        // the loop.
        do
        {
            batch = Fetch(r => resultSet.Next(r, CancellationToken.None));
            rows.AddRange(batch);
        } while (batch.Count > 0);

        return rows;
    }

    public static List<object?[]> Query(this IJdbcConnection connection, string sql)
    {
        var statement = connection.Statement();
        // All rows are read before the statement is closed.
        var rows = statement.ExecuteQuery(sql).Rows();
        statement.Close();
        return rows;
    }

    /// <summary>
    /// Gives the int code for a SqlDbType, the form that the parameter methods take.
    /// </summary>
    public static int Type(SqlDbType type) => (int)type;

    private sealed class Receiver : IRowsReceiver
    {
        public List<object?[]> Rows { get; } = new();

        /// <summary>
        /// Each column of the row is converted with Plain, so a row becomes one object array.
        /// </summary>
        public void Add(RdGetResultSetRow row) => Rows.Add(row.Columns.Select(c => c.Value.Plain()).ToArray());

        /// <summary>
        /// Done is ignored, because Rows detects the end from an empty batch instead.
        /// </summary>
        public void Done()
        {
        }
    }
}
