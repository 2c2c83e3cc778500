/*
 * Calls sp_cursorfetch to read rows from an open server cursor, returning them through the
 * StatementsReader that QueryCommand produces. Its four integer inputs have fixed positions:
 * cursor handle 0, fetch type 1, row position 2 and row count 3. Build throws if a lower position
 * is unset while a higher one is set; for example, setting 0, 1 and 3 fails at position 2.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Enums;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class SpCursorFetchCommand : QueryCommand
{
    private const string CursorParameter = "@cursor";
    private const string FetchTypeParameter = "@fetchtype";
    private const string RowsPositionParameter = "@rownum";
    private const string RowsNumberParameter = "@nrows";
    
    public SpCursorFetchCommand(SqlConnection connection, IValueGetterProvider provider) : 
        base(connection, provider, CommandType.StoredProcedure, "sp_cursorfetch")
    {
    }

    public void UseCursorHandle(int cursorHandle)
    {
        var parameter = new SqlParameter
        {
            ParameterName = CursorParameter,
            SqlDbType = SqlDbType.Int,
            Value = cursorHandle
        };
        AddParameter(parameter, 0);
    }

    public void UseFetchType(SqlServerFetchType cursorType)
    {
        var parameter = new SqlParameter
        {
            ParameterName = FetchTypeParameter,
            SqlDbType = SqlDbType.Int,
            Value = (int)cursorType
        };
        AddParameter(parameter, 1);
    }

    public void UseRowPosition(int rowPosition)
    {
        var parameter = new SqlParameter
        {
            ParameterName = RowsPositionParameter,
            SqlDbType = SqlDbType.Int,
            Value = rowPosition
        };
        AddParameter(parameter, 2);
    }

    public void UseRowsNumber(int rowsNumber)
    {
        var parameter = new SqlParameter
        {
            ParameterName = RowsNumberParameter,
            SqlDbType = SqlDbType.Int,
            Value = rowsNumber
        };
        AddParameter(parameter, 3);
    }
}
