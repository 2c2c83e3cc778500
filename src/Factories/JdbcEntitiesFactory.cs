/*
 * Builds the driver's JDBC-side objects. It initializes one injected connection with its
 * dependencies, and it creates metadata, result sets, rows and three kinds of statement through
 * delegates supplied at construction. Every object it creates except rows gets a lifetime nested
 * in the caller's lifetime, so terminating a connection or statement lifetime also ends everything
 * created under it. Rows are built at once: each column value runs through its metadata filters
 * and is then converted into a response column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using JdbcDriver.Backend.Contracts.Translators;
using JetBrains.Lifetimes;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Jdbc.ResultSets;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row.Metadata;
using SqlServerDriver.Backend.Jdbc.Statements;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Sql.Cursors.Open;

namespace SqlServerDriver.Backend.Factories;

internal class JdbcEntitiesFactory : IJdbcEntitiesFactory
{
    /// <summary>
    /// A single connection instance is supplied at construction. CreateConnection initializes and
    /// returns this same object each time it is called; it never creates a new one.
    /// </summary>
    private readonly SqlServerConnection _connection;
    private readonly IValueGetterProvider _valueGetterProvider;
    private readonly SqlServerDatabaseMetadata.Factory _databaseMetadataFactory;
    private readonly SqlServerPreparedStatement.Factory _preparedStatementFactory;
    private readonly SqlServerCallableStatement.Factory _callableStatementFactory;
    private readonly SqlServerBasicStatement.Factory _statementFactory;

    public JdbcEntitiesFactory(
        SqlServerConnection connection,
        IValueGetterProvider valueGetterProvider,
        SqlServerDatabaseMetadata.Factory databaseMetadataFactory,
        SqlServerPreparedStatement.Factory preparedStatementFactory,
        SqlServerCallableStatement.Factory callableStatementFactory,
        SqlServerBasicStatement.Factory statementFactory
    )
    {
        _connection = connection;
        _valueGetterProvider = valueGetterProvider;
        _databaseMetadataFactory = databaseMetadataFactory;
        _preparedStatementFactory = preparedStatementFactory;
        _callableStatementFactory = callableStatementFactory;
        _statementFactory = statementFactory;
    }

    public SqlServerConnection CreateConnection(Lifetime parentLifetime, string connectionString)
    {
        // The connection is given this factory and a lifetime nested in parentLifetime, so
        // terminating the parent ends the connection.
        _connection.Initialize(connectionString, parentLifetime.CreateNested(), _valueGetterProvider, this);
        return _connection;
    }

    public SqlServerDatabaseMetadata CreateDatabaseMetadata(Lifetime connectionLifetime)
    {
        // Each call creates a new metadata object with its own nested lifetime.
        return _databaseMetadataFactory(connectionLifetime.CreateNested());
    }

    public SqlServerResultSet CreateResultSet(
        ISqlServerStatement parent,
        OpenCursor cursor,
        int fetchSize,
        Lifetime lifetime,
        JdbcResultSetHoldability holdability
    )
    {
        return new SqlServerResultSet(
            fetchSize,
            holdability,
            parent,
            cursor,
            lifetime.CreateNested()
        );
    }

    /// <summary>
    /// Values are matched to metadata by index, so there must be at least metadata.Count values.
    /// Extra values are ignored, and too few cause an index exception.
    /// </summary>
    public RdGetResultSetRow CreateResultSetRow(
        object?[] values,
        ResultSetRowMetadata metadata,
        RdResultSetRowStatus initialStatus
    )
    {
        var columns = new List<RdGetResultSetColumn>(metadata.Count);
        for (var index = 0; index < metadata.Count; index++)
        {
            var value = values[index];
            var filters = metadata[index].Filters;
            // Filters run in list order, each one taking the previous output, so filters A then B
            // give B(A(value)). With no filters the raw value is kept unchanged.
            value = filters.Count > 0
                ? filters.Aggregate(value, (current, filter) => filter.Convert(current))
                : values[index];

            // Each filtered value is converted to a response using that column's SQL type from the
            // metadata.
            columns.Add(new RdGetResultSetColumn(value!.ToResponse(metadata[index].SqlType)));
        }

        return new RdGetResultSetRow(columns, initialStatus);
    }

    public SqlServerBasicStatement CreateStatement(
        ExecutionMode executionMode,
        Lifetime parentLifetime,
        JdbcResultSetType resultSetType,
        JdbcResultSetConcurrency concurrency,
        JdbcResultSetHoldability holdability,
        int maxFieldSize,
        int maxRows,
        int fetchSize,
        FetchDirection fetchDirection,
        int queryTimeout)
    {
        // Arguments are passed on in the order the delegate expects, and the statement gets a
        // lifetime nested in parentLifetime.
        return _statementFactory(executionMode, resultSetType, concurrency, holdability, maxFieldSize,
            maxRows, fetchSize, fetchDirection, queryTimeout, parentLifetime.CreateNested());
    }

    public SqlServerPreparedStatement CreatePreparedStatement(
        ExecutionMode executionMode,
        RdParsedStatement parsedStatement,
        Lifetime parentLifetime,
        JdbcResultSetType resultSetType,
        JdbcResultSetConcurrency concurrency,
        JdbcResultSetHoldability holdability,
        int maxFieldSize,
        int maxRows,
        int fetchSize,
        FetchDirection fetchDirection,
        int queryTimeout)
    {
        // The delegate takes the parsed statement before the execution mode, which is not the
        // order of this method's own parameters.
        return _preparedStatementFactory(parsedStatement, executionMode, resultSetType, concurrency,
            holdability, maxFieldSize, maxRows, fetchSize, fetchDirection, queryTimeout,
            parentLifetime.CreateNested());
    }

    public SqlServerCallableStatement CreateCallableStatement(
        ExecutionMode executionMode,
        RdParsedStatement parsedStatement,
        Lifetime parentLifetime,
        JdbcResultSetType resultSetType,
        JdbcResultSetConcurrency concurrency,
        JdbcResultSetHoldability holdability,
        int maxFieldSize,
        int maxRows,
        int fetchSize,
        FetchDirection fetchDirection,
        int queryTimeout)
    {
        return _callableStatementFactory(parsedStatement, executionMode, resultSetType, concurrency,
            holdability, maxFieldSize, maxRows, fetchSize, fetchDirection, queryTimeout,
            parentLifetime.CreateNested());
    }
}
