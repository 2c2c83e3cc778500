/*
 * Creates the driver's JDBC-facing objects: a connection from a connection string, its database
 * metadata, three kinds of statement, result sets over an open server cursor, and rows of read
 * values. Creators that take a Lifetime receive their owner's lifetime rather than making one.
 */
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using JetBrains.Lifetimes;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.ResultSets;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Metadata;
using SqlServerDriver.Backend.Jdbc.Statements;
using SqlServerDriver.Backend.Sql.Cursors.Open;

namespace SqlServerDriver.Backend.Factories.Interfaces;

internal interface IJdbcEntitiesFactory
{
    SqlServerConnection CreateConnection(Lifetime parentLifetime, string connectionString);

    SqlServerDatabaseMetadata CreateDatabaseMetadata(Lifetime connectionLifetime);

    /// <summary>
    /// The parent is typed as ISqlServerStatement, which exposes only the created and closed
    /// callbacks.
    /// </summary>
    SqlServerResultSet CreateResultSet(ISqlServerStatement parent, OpenCursor cursor, int fetchSize, Lifetime lifetime,
        JdbcResultSetHoldability holdability);

    RdGetResultSetRow CreateResultSetRow(object?[] values, ResultSetRowMetadata metadata,
        RdResultSetRowStatus initialStatus);

    /// <summary>
    /// Unlike this plain statement, the prepared and callable ones below also take an
    /// RdParsedStatement holding native SQL and its '?' positions.
    /// </summary>
    SqlServerBasicStatement CreateStatement(ExecutionMode executionMode, Lifetime parentLifetime,
        JdbcResultSetType resultSetType, JdbcResultSetConcurrency concurrency, JdbcResultSetHoldability holdability,
        int maxFieldSize, int maxRows, int fetchSize, FetchDirection fetchDirection, int queryTimeout);

    SqlServerPreparedStatement CreatePreparedStatement(ExecutionMode executionMode, RdParsedStatement parsedStatement,
        Lifetime parentLifetime, JdbcResultSetType resultSetType, JdbcResultSetConcurrency concurrency,
        JdbcResultSetHoldability holdability, int maxFieldSize, int maxRows, int fetchSize,
        FetchDirection fetchDirection, int queryTimeout);

    SqlServerCallableStatement CreateCallableStatement(ExecutionMode executionMode, RdParsedStatement parsedStatement,
        Lifetime parentLifetime, JdbcResultSetType resultSetType, JdbcResultSetConcurrency concurrency,
        JdbcResultSetHoldability holdability, int maxFieldSize, int maxRows, int fetchSize,
        FetchDirection fetchDirection, int queryTimeout);
}
