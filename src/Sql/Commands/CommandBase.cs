/*
 * Base for every SQL command in this set. The constructor creates one SqlCommand on the
 * connection, and subclasses register parameters by position through AddParameter. Execute
 * attaches those parameters in order, hooks up cancellation, fires BeforeExecuted, runs the
 * subclass's DoExecute and records the server message codes seen during that call.
 * ReadOutParameter relies on the subclass's Drain to finish reading results before it takes output
 * values.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using JetBrains.Collections.Viewable;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.Commands;

internal abstract class CommandBase<T> : ICommand<T>
{
    private readonly SqlConnection _connection;

    private readonly Signal<JetBrains.Core.Unit> _beforeExecutedSignal = new();

    private readonly Dictionary<int, SqlParameter> _parameters = new();

    private readonly SqlCommand _sqlCommand;

    /// <summary>
    /// Codes accumulate across every Execute of this instance, and ReceivedMessage searches this
    /// list.
    /// </summary>
    private readonly List<int> _receivedMessageCodes = new();

    private CancellationToken? _cancellation;

    protected CommandBase(SqlConnection connection, CommandType commandType, string commandText)
    {
        _connection = connection;
        _sqlCommand = connection.CreateCommand();
        _sqlCommand.CommandType = commandType;
        _sqlCommand.CommandText = commandText;
        // In SqlClient a timeout of zero means no time limit; UseTimeout can replace it before
        // Execute.
        _sqlCommand.CommandTimeout = 0;
    }

    public ISource<JetBrains.Core.Unit> BeforeExecuted => _beforeExecutedSignal;

    public bool ReceivedMessage(int messageCode)
    {
        return _receivedMessageCodes.Contains(messageCode);
    }

    public void UseTimeout(int timeout)
    {
        _sqlCommand.CommandTimeout = timeout;
    }

    public void UseCancellationToken(CancellationToken cancellationToken)
    {
        _cancellation = cancellationToken;
    }

    public T Execute()
    {
        var command = Build();

        var cancellationToken = _cancellation ?? CancellationToken.None;
        // The registration is disposed when Execute returns, so a cancel after that no longer
        // reaches the command.
        using var tokenRegistration = cancellationToken.Register(() => command.Cancel());

        _beforeExecutedSignal.Fire();

        using var eventListener = new SqlConnectionEventListener(_connection);
        var result = DoExecute(command);
        _receivedMessageCodes.AddRange(eventListener.GetReceivedMessagesCodes());

        return result;
    }

    public virtual void Dispose()
    {
        _sqlCommand?.Dispose();
    }

    protected void AddParameter(SqlParameter parameter, int index)
    {
        _parameters[index] = parameter;
    }
    
    protected object ReadOutParameter(string parameterName)
    {
        // SqlClient sets output parameter values only after the result data has been read, so any
        // remaining rows are consumed first.
        Drain();
        return _sqlCommand.Parameters[parameterName].Value;
    }
    
    public abstract void Drain();
    
    protected abstract T DoExecute(SqlCommand command);
    
    private SqlCommand Build()
    {
        var parametersCount = _parameters.Count;

        // Indices must run from 0 with no gaps. For example, with indices 0, 1 and 3 stored, Count
        // is 3, the loop reaches 2, finds nothing and throws.
        for (var i = 0; i < parametersCount; i++)
        {
            if (!_parameters.TryGetValue(i, out var parameter))
            {
                throw new InvalidOperationException(
                    $"Parameter number {i} is not set for command: {GetType()}");
            }

            _sqlCommand.Parameters.Add(parameter);
        }

        return _sqlCommand;
    }
}
