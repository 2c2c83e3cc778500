/*
 * Builds SET TRANSACTION ISOLATION LEVEL from the JDBC isolation value; for example,
 * RepeatableRead yields SET TRANSACTION ISOLATION LEVEL REPEATABLE READ.
 */
using JdbcDriver.Backend.Contracts.Enums;
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class SetIsolationLevelCommand : NonQueryCommand
{
    public SetIsolationLevelCommand(SqlConnection connection, JdbcTransactionIsolation isolation) : 
        base(connection, System.Data.CommandType.Text, GetCommandText(isolation))
    {
    }

    private static string GetCommandText(JdbcTransactionIsolation isolation)
    {
        // Only the four listed levels are mapped. Any other value throws while the base
        // constructor arguments are being evaluated, before a SqlCommand exists.
        var isolationLevel = isolation switch {
            JdbcTransactionIsolation.ReadUncommitted => "READ UNCOMMITTED",
            JdbcTransactionIsolation.ReadCommitted => "READ COMMITTED",
            JdbcTransactionIsolation.RepeatableRead => "REPEATABLE READ",
            JdbcTransactionIsolation.Serializable => "SERIALIZABLE",
            _ => throw new ArgumentOutOfRangeException(nameof(isolation), isolation, null)
        };

        return $"SET TRANSACTION ISOLATION LEVEL {isolationLevel}";
    }
}
