/*
 * Makes user errors on the connection arrive as info messages while the cookie lives; Dispose sets
 * the flag to false rather than restoring an earlier value.
 */
using System;
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Utils;

public readonly struct UserErrorsSuppressorCookie : IDisposable
{
    private readonly SqlConnection _connection;

    public UserErrorsSuppressorCookie(SqlConnection connection)
    {
        _connection = connection;
        _connection.FireInfoMessageEventOnUserErrors = true;
    }
    
    public void Dispose()
    {
        _connection.FireInfoMessageEventOnUserErrors = false;
    }
}
