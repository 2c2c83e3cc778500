using System.Data;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Enums;

namespace SqlServerDriver.Backend.Sql.Commands;

/// <summary>
/// Positional call to sp_cursor: slots 0 to 3 hold cursor, optype, rownum and table; statement
/// values follow from slot 4.
/// </summary>
internal class SpCursorCommand : NonQueryCommand
{
    private const string CursorParameter = "@cursor";
    private const string OperationTypeParameter = "@optype";
    private const string RowsPositionParameter = "@rownum";
    private const string TableParameter = "@table";
    
    /// <summary>
    /// Unnamed statement parameters, whose names are cleared just before execution.
    /// </summary>
    private readonly List<SqlParameter> _parametersToEraseNames = new();
    
    public SpCursorCommand(SqlConnection connection) : 
        base(connection, CommandType.StoredProcedure, "sp_cursor")
    {
        // Slot 3 gets an empty table name up front, so it is filled even when UseTable is never
        // called.
        SetDefaultTableName();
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

    public void UseOperationType(CursorOperationType operationType)
    {
        var parameter = new SqlParameter
        {
            ParameterName = OperationTypeParameter,
            SqlDbType = SqlDbType.Int,
            Value = (int)operationType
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

    /// <summary>
    /// Targets slot 3, the same slot filled by the default set in the constructor.
    /// </summary>
    public void UseTable(string tableName)
    {
        var parameter = new SqlParameter
        {
            ParameterName = TableParameter,
            SqlDbType = SqlDbType.NVarChar,
            Value = tableName
        };
        AddParameter(parameter, 3);
    }
    
    /// <summary>
    /// Starts at 4 because slots 0 to 3 hold the fixed sp_cursor arguments; values keep the
    /// enumeration order.
    /// </summary>
    public void UseParametersForStatement(IEnumerable<SqlParameter> statementParameters)
    {
        var index = 4;

        foreach (var parameter in statementParameters)
        {
            // A null or empty name marks a parameter that must be sent by position alone.
            if (string.IsNullOrEmpty(parameter.ParameterName))
            {
                _parametersToEraseNames.Add(parameter);
            }
            
            AddParameter(parameter, index++);
        }
    }
    
    /// <summary>
    /// Names are cleared only here, after every parameter has been added through AddParameter.
    /// </summary>
    protected override int DoExecute(SqlCommand command)
    {
        foreach (var parameter in _parametersToEraseNames)
        {
            parameter.ParameterName = null;
        }

        return base.DoExecute(command);
    }

    private void SetDefaultTableName()
    {
        var parameter = new SqlParameter
        {
            ParameterName = TableParameter,
            SqlDbType = SqlDbType.NVarChar,
            Value = string.Empty
        };
        AddParameter(parameter, 3);
    }
}
