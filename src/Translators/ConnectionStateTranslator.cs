/*
 * Maps ADO.NET connection states onto driver states, treating a still-connecting or broken
 * connection as Unconnected.
 */
using System.Data;
using JdbcDriver.Backend.Contracts.Models;

namespace SqlServerDriver.Backend.Translators;

internal static class ConnectionStateTranslator
{
    public static RdConnectionState ToJdbcConnectionState(this ConnectionState connectionState)
    {
        // ConnectionState is a flags enum, so a combined value such as Open | Executing matches no
        // arm and throws ArgumentOutOfRangeException.
        return connectionState switch
        {
            ConnectionState.Closed or ConnectionState.Connecting or ConnectionState.Broken => RdConnectionState.Unconnected,
            ConnectionState.Open or ConnectionState.Executing or ConnectionState.Fetching => RdConnectionState.Ready,
            _ => throw new ArgumentOutOfRangeException(nameof(connectionState), connectionState, null)
        };
    }
}
