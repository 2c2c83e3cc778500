// Stand-in for the contracts library JdbcDriver.Backend.Contracts, which can't be had here: only the types and members the project uses.
using JdbcDriver.Backend.Contracts.Interfaces;

namespace JdbcDriver.Backend.Contracts.Models;

/// <summary>A date without time of day (java.sql.Date).</summary>
public class Date(DateTime value)
{
    public DateTime Value { get; } = value.Date;
}

public class ExecutionResult
{
    public ExecutionResult(int updateCount) => UpdateCount = updateCount;

    public ExecutionResult(IJdbcResultSet resultSet)
    {
        ResultSet = resultSet;
        UpdateCount = -1;
    }

    public int UpdateCount { get; }

    public IJdbcResultSet? ResultSet { get; }
}

public class ExecuteBatchResult(int[] updateCounts, Exception? error)
{
    public int[] UpdateCounts { get; } = updateCounts;

    public Exception? Error { get; } = error;
}

public enum RdConnectionState
{
    Unconnected = 0,
    Ready = 1
}

public enum RdResultSetRowStatus
{
    InsertedOrOriginal = 0,
    NotModified = 1
}

public class RdFullyQualifiedName(string name, string? schemaName = null, string? databaseName = null)
{
    public string Name { get; } = name;

    public string? SchemaName { get; } = schemaName;

    public string? DatabaseName { get; } = databaseName;
}

/// <summary>A statement as the front end parsed it: native SQL and the positions of its '?' markers.</summary>
public class RdParsedStatement(
    string nativeSql,
    List<int>? parameterPositions = null,
    RdFullyQualifiedName? procedureName = null,
    bool hasReturnValue = false)
{
    public string NativeSql { get; } = nativeSql;

    public List<int> ParameterPositions { get; } = parameterPositions ?? [];

    public RdFullyQualifiedName? ProcedureName { get; } = procedureName;

    public bool HasReturnValue { get; } = hasReturnValue;
}

public class RdGetResultSetColumn(RdGetValueResponse value)
{
    public RdGetValueResponse Value { get; } = value;
}

public class RdGetResultSetRow(List<RdGetResultSetColumn> columns, RdResultSetRowStatus status)
{
    public List<RdGetResultSetColumn> Columns { get; } = columns;

    public RdResultSetRowStatus Status { get; } = status;
}

/// <summary>A value the host sends: its SqlDbType code and the value in the form the getters answer with.</summary>
public class RdSetValue(int sqlType, RdGetValueResponse value)
{
    public int SqlType { get; } = sqlType;

    public RdGetValueResponse Value { get; } = value;
}

public class RdSetResultSetColumn(int positionInRow, RdSetValue value)
{
    public int PositionInRow { get; } = positionInRow;

    public RdSetValue Value { get; } = value;
}

public class RdInsertRowRequest(List<RdSetResultSetColumn> columns)
{
    public List<RdSetResultSetColumn> Columns { get; } = columns;
}

public class RdUpdateRowRequest(int positionInBatch, List<RdSetResultSetColumn> columns)
{
    public int PositionInBatch { get; } = positionInBatch;

    public List<RdSetResultSetColumn> Columns { get; } = columns;
}

public class RdDeleteRowRequest(int positionInBatch)
{
    public int PositionInBatch { get; } = positionInBatch;
}

public class ServerInformationMessage(string message, int number, string state)
{
    public string Message { get; } = message;

    public int Number { get; } = number;

    public string State { get; } = state;
}
