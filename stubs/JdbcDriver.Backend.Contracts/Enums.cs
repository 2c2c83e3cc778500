// Stand-in for the contracts library JdbcDriver.Backend.Contracts, which can't be had here: only the types and members the project uses.
namespace JdbcDriver.Backend.Contracts.Enums;

public enum ExecutionMode
{
    Default = 0,
    ExecuteSql = 1,
    SpDoNotWrapWithExec = 2,
    Rpc = 3
}

public enum FetchDirection
{
    Forward = 1000
}

public enum JdbcResultSetConcurrency
{
    ReadOnly = 1007,
    Updatable = 1008
}

public enum JdbcResultSetHoldability
{
    HoldCursorsOverCommit = 1,
    CloseCursorsAtCommit = 2
}

public enum JdbcResultSetType
{
    ForwardOnly = 1003,
    ScrollInsensitive = 1004,
    ScrollSensitive = 1005
}

public enum JdbcTransactionIsolation
{
    ReadUncommitted = 1,
    ReadCommitted = 2,
    RepeatableRead = 4,
    Serializable = 8
}

public enum ParameterMode
{
    In = 1,
    InOut = 2,
    Out = 4,
    ReturnValue = 5
}

public enum ParameterNullability
{
    NoNulls = 0,
    NullsAllowed = 1,
    NullableUnknown = 2
}
