using JdbcDriver.Backend.Contracts.Enums;
using SqlServerDriver.Backend.Jdbc.ResultSets;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row;
using SqlServerDriver.Backend.Jdbc.Statements.Parsing;
using SqlServerDriver.Backend.Sql.Types;

namespace SqlServerDriver.Backend.Jdbc.Statements.Parameters.Retrieval;

internal class StoredProcedureParamsRetriever
{
    private readonly SqlServerConnection _connection;

    public StoredProcedureParamsRetriever(SqlServerConnection connection)
    {
        _connection = connection;
    }

    /// <summary>
    /// Call only for statements whose ProcedureFullName is set. The first access is null-forgiven
    /// and the next two rely on it.
    /// </summary>
    public IReadOnlyCollection<SqlServerStatementParameterMetadata> GetParamsMetadata(ParsedStatement parsedStatement)
    {
        var parameterMetadata = new List<SqlServerStatementParameterMetadata>();

        var database = parsedStatement.ProcedureFullName!.DatabaseName;
        var schema = parsedStatement.ProcedureFullName.SchemaName;
        var procedure = parsedStatement.ProcedureFullName.Name;

        // The cast assumes Metadata returns a SqlServerResultSet.
        var result = (_connection.Metadata.GetProcedureColumns(database, schema, procedure, null) as SqlServerResultSet)!;

        IReadOnlyCollection<SqlServerResultSetRow> batch;
        // Reads batches until one comes back empty; that final empty batch adds nothing.
        do
        {
            batch = result.Next();
            for (var i = 0; i < batch.Count; i++)
            {
                var parameterName = GetParameterName(batch.ElementAt(i));

                // The return value row is kept only when the parsed statement captures a return
                // value, so the list matches the parameters the call uses.
                if (parameterName == "@RETURN_VALUE" && !parsedStatement.HasReturnValue)
                    continue;

                parameterMetadata.Add(ConstructParameter(batch.ElementAt(i), parameterName));
            }
        } while (batch.Count != 0);

        result.Close();

        return parameterMetadata;
    }

    private SqlServerStatementParameterMetadata ConstructParameter(SqlServerResultSetRow row, string parameterName)
    {
        return new SqlServerStatementParameterMetadata(
            GetParameterDirection(row),
            GetDataType(row),
            GetPrecision(row),
            GetScale(row),
            GetIsNullable(row),
            parameterName);
    }

    private string GetParameterName(SqlServerResultSetRow row)
    {
        return row.GetValue<string>("COLUMN_NAME");
    }

    private SqlServerType GetDataType(SqlServerResultSetRow row)
    {
        return SqlServerTypes.Of(row.GetValue<string>("TYPE_NAME"));
    }

    private ParameterNullability GetIsNullable(SqlServerResultSetRow row)
    {
        // Null or any value other than 0 and 1 maps to unknown.
        var nullable = row.GetValue<short?>("NULLABLE");
        switch (nullable)
        {
            case 0:
                return ParameterNullability.NoNulls;
            case 1:
                return ParameterNullability.NullsAllowed;
            default:
                return ParameterNullability.NullableUnknown;
        }
    }

    private ParameterMode GetParameterDirection(SqlServerResultSetRow row)
    {
        // Codes 2, 4 and 5 map to InOut, Out and ReturnValue. Every other value, including 1 and
        // null, maps to In.
        var columnType = row.GetValue<short?>("COLUMN_TYPE");
        switch (columnType)
        {
            case 2:
                return ParameterMode.InOut;
            case 4:
                return ParameterMode.Out;
            case 5:
                return ParameterMode.ReturnValue;
            default:
                return ParameterMode.In;
        }
    }

    private int GetPrecision(SqlServerResultSetRow row)
    {
        // A null precision or scale becomes 0.
        return row.GetValue<int?>("PRECISION") ?? 0;
    }

    private int GetScale(SqlServerResultSetRow row)
    {
        return row.GetValue<short?>("SCALE") ?? 0;
    }
}
