/*
 * Listens to a SqlConnection's info messages from construction until Dispose and routes each
 * SqlError by class: 11 and above goes to the error callback as a converted exception, lower
 * classes go to the info callback. Every error is also recorded, so callers can later ask which
 * message numbers arrived. Each subscribe call keeps one callback and replaces any earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Exceptions.Utils;

namespace SqlServerDriver.Backend.Utils;

public class SqlConnectionEventListener : IDisposable
{
    private readonly SqlConnection _sqlConnection;
    private readonly List<SqlError> _messagesReceived = new();
    private Action<Exception>? _onError;
    private Action<SqlError>? _onInfo;
    private const byte CMD_MIN_ERROR_CLASS = 11;

    public SqlConnectionEventListener(SqlConnection sqlConnection)
    {
        _sqlConnection = sqlConnection;
        _sqlConnection.InfoMessage += SqlConnectionOnInfoMessage;
    }

    public void Dispose()
    {
        // Without detaching, the connection's event keeps this listener reachable and keeps
        // invoking it.
        _sqlConnection.InfoMessage -= SqlConnectionOnInfoMessage;
    }

    public bool ReceivedMessage(int messageNumber) => 
        _messagesReceived.Exists(x => x.Number == messageNumber);

    public IEnumerable<int> GetReceivedMessagesCodes() => 
        _messagesReceived.Select(x => x.Number);

    public void SubscribeOnErrors(Action<Exception> onError) =>
        _onError = onError;

    public void SubscribeOnInfo(Action<SqlError> onInfo) =>
        _onInfo = onInfo;
    
    private void SqlConnectionOnInfoMessage(object sender, SqlInfoMessageEventArgs e)
    {
        foreach (SqlError error in e.Errors)
        {
            if (error.Class >= CMD_MIN_ERROR_CLASS)
            {
                _onError?.Invoke(SqlServerExceptionConverter.AsDbmsException(error));
            }
            else
            {
                _onInfo?.Invoke(error);
            }
            // Recorded whether or not a callback is set, so a message that arrived before
            // subscribing still counts in ReceivedMessage.
            _messagesReceived.Add(error);
        }
    }
}
