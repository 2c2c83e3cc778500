/*
 * Calls sp_cursorexecute on a prepared statement handle and reads back the cursor it opened.
 * Positions are fixed: 0 is the statement handle, 1 the cursor output, 2 the scroll options, 3 the
 * concurrency options, 4 the row count output, and the statement's own parameters start at 5. The
 * constructor fills positions 1 and 4. Callers must set 0, 2 and 3 before Execute, because Build
 * throws at the first missing one.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Enums;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class SpCursorExecuteCommand : QueryCommand
{
    private const string StatementHandleParameter = "@statementHandle";
    private const string CursorParameter = "@cursor";
    private const string ConcurrencyParameter = "@ccopt";
    private const string CursorTypeParameter = "@scrollopt";
    private const string RowsCountParameter = "@rowcount";
    
    public SpCursorExecuteCommand(SqlConnection sqlConnection, IValueGetterProvider provider) : 
        base(sqlConnection, provider, CommandType.StoredProcedure, "sp_cursorexecute")
    {
        AddCursorParameter();
        AddRowsCountParameter();
    }

    public void UseStatementHandle(int handle)
    {
        var parameter = new SqlParameter
        {
            ParameterName = StatementHandleParameter,
            SqlDbType = SqlDbType.Int,
            Value = handle
        };
        AddParameter(parameter, 0);
    }
    
    public void UseCursorType(CursorType cursorType)
    {
        var parameter = new SqlParameter
        {
            ParameterName = CursorTypeParameter,
            SqlDbType = SqlDbType.Int,
            Direction = ParameterDirection.InputOutput,
            Value = cursorType
        };
        AddParameter(parameter, 2);
    }
    
    public void UseConcurrency(CursorConcurrency concurrency)
    {
        var parameter = new SqlParameter
        {
            ParameterName = ConcurrencyParameter,
            SqlDbType = SqlDbType.Int,
            Direction = ParameterDirection.InputOutput,
            Value = concurrency
        };
        AddParameter(parameter, 3);
    }

    public void UseParametersForStatement(IEnumerable<SqlParameter> statementParameters)
    {
        // Statement parameters follow the five fixed slots, so the first one lands at 5, the
        // second at 6, and so on.
        var index = 5;

        foreach (var parameter in statementParameters)
        {
            AddParameter(parameter, index++);
        }
    }

    /// <summary>
    /// Each Get method reads an output parameter, which first drains the returned StatementsReader,
    /// so call these only once its rows are no longer needed.
    /// </summary>
    public int GetReturnedRowsCount()
    {
        return Convert.ToInt32(ReadOutParameter(RowsCountParameter));
    }

    public int GetReturnedCursorHandle()
    {
        return Convert.ToInt32(ReadOutParameter(CursorParameter));
    }

    public CursorType GetReturnedCursorType()
    {
        var raw = Convert.ToInt32(ReadOutParameter(CursorTypeParameter));
        // Only the low five bits are kept: a raw value of 36 (0x24) becomes 36 & 0x1f = 4 before
        // the cast.
        return (CursorType)(raw & 0x1f);
    }

    public CursorConcurrency GetReturnedCursorConcurrency()
    {
        var raw = Convert.ToInt32(ReadOutParameter(ConcurrencyParameter));
        // Only the low four bits are kept: a raw value of 18 (0x12) gives 18 & 0xf = 2.
        return (CursorConcurrency)(raw & 0xf);
    }

    private void AddCursorParameter()
    {
        var parameter = new SqlParameter
        {
            ParameterName = CursorParameter,
            SqlDbType = SqlDbType.Int,
            Direction = ParameterDirection.Output
        };
        AddParameter(parameter, 1);
    }

    private void AddRowsCountParameter()
    {
        var parameter = new SqlParameter
        {
            ParameterName = RowsCountParameter,
            SqlDbType = SqlDbType.Int,
            Direction = ParameterDirection.Output
        };
        AddParameter(parameter, 4);
    }
}
