/*
 * Reads an output parameter's value after the statement's results have been consumed, converting
 * it with a value getter chosen by the parameter's SqlDbType.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Sql.SqlReader;

namespace SqlServerDriver.Backend.Jdbc.Statements.Parameters.Models;

internal class OutputValue
{
    private readonly StatementsReader _dataReader;
    private readonly SqlParameter _sqlParameter;
    private readonly IValueGetterProvider _converterProvider;

    public OutputValue(StatementsReader dataReader, SqlParameter sqlParameter, IValueGetterProvider converterProvider)
    {
        _dataReader = dataReader;
        _sqlParameter = sqlParameter;
        _converterProvider = converterProvider;
    }

    public object? GetValue()
    {
        // SqlClient fills output parameters only after the result sets have been read, so the
        // reader is drained before the value is taken.
        _dataReader.Drain();

        return _converterProvider.Get(GetSqlType()).GetValue(_sqlParameter);
    }

    public SqlDbType GetSqlType()
    {
        return _sqlParameter.SqlDbType;
    }
}
