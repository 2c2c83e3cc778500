/*
 * Holds the state of one statement parameter: an optional pending input value from SetValue, an
 * optional output type from MarkAsOut, and, once Register binds it to an executed SqlParameter, an
 * OutputValue that GetOutValue reads back. ExpectsOutputValue becomes true once MarkAsOut
 * succeeds.
 */
using SqlServerDriver.Backend.Converters.Get.Implementation;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Exceptions.Utils;
using SqlServerDriver.Backend.Jdbc.Statements.Parameters.Models;
using SqlServerDriver.Backend.Sql.SqlReader;
using SqlServerDriver.Backend.Utils;
using JdbcDriver.Backend.Contracts.Interfaces;
using Microsoft.Data.SqlClient;
using System;
using System.Data;

namespace SqlServerDriver.Backend.Jdbc.Statements.Parameters;

internal class SqlServerStatementParameter : IJdbcStatementParameter
{
    private readonly IValueGetterProvider _valueGetterProvider;
    private OutputValue? _outputValue;

    public SqlDbType? OutputType { get; private set; }
    public PendingInputValue? InputValue { get; private set; }

    public SqlServerStatementParameter(IValueGetterProvider valueGetterProvider)
    {
        _valueGetterProvider = valueGetterProvider;
    }

    /// <summary>
    /// The integer is checked against the defined SqlDbType members before the cast, so an
    /// undefined code throws instead of storing an out-of-range enum value; a later call replaces
    /// the earlier type.
    /// </summary>
    public void MarkAsOut(int type)
    {
        if (!IsValidSqlType(type))
            throw ExpectedExceptionFactory.InvalidSqlType(type);

        OutputType = (SqlDbType)type;
    }

    public void SetValue(object? value, int type)
    {
        InputValue = new PendingInputValue(value, type);
    }

    /// <summary>
    /// Only the input value is dropped; an output type set by MarkAsOut stays.
    /// </summary>
    public void ClearPendingValue()
    {
        InputValue = null;
    }

    public void Register(StatementsReader dataReader, SqlParameter sqlParameter)
    {
        _outputValue = new OutputValue(dataReader, sqlParameter, _valueGetterProvider);
    }

    /// <summary>
    /// Throws until Register has been called; the SQL type is returned as its integer enum code.
    /// </summary>
    public (object? value, int sqlType) GetOutValue()
    {
        if (_outputValue is null)
            throw new Exception("There is no output value");

        return (_outputValue.GetValue(), (int)_outputValue.GetSqlType());
    }

    public bool ExpectsOutputValue()
    {
        return OutputType is not null;
    }

    private static bool IsValidSqlType(int type)
    {
        return CachedEnum<SqlDbType>.IsDefined(type);
    }
}
