/*
 * Runs a command that yields rows by wrapping the SqlCommand in a StatementsReader built with the
 * value getter provider. The reader is kept so that Drain can finish reading it before
 * ReadOutParameter in the base class takes output values.
 */
using System.Data.Common;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Sql.SqlReader;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class QueryCommand : CommandBase<StatementsReader>
{
    private StatementsReader? _statementReader;

    private readonly IValueGetterProvider _valueGetterProvider;
    
    public QueryCommand(SqlConnection connection, IValueGetterProvider valueGetterProvider,
        System.Data.CommandType commandType, string commandText) 
        : base(connection, commandType, commandText)
    {
        _valueGetterProvider = valueGetterProvider;
    }

    public override void Drain()
    {
        // A closed reader has nothing left to read, so it is skipped.
        if (_statementReader is { IsClosed: false })
        {
            _statementReader.Drain();
        }
    }
    
    protected override StatementsReader DoExecute(SqlCommand command)
    {
        _statementReader = new StatementsReader(command, _valueGetterProvider);
        return _statementReader;
    }
}
