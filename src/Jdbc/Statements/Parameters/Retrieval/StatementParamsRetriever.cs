/*
 * Asks the server to describe a statement's parameters and turns each described row into parameter
 * metadata. The SQL, with its markers replaced, runs through a StatementParametersQuery, and
 * batches are read until an empty one comes back. A row either carries a system type name, which
 * is split into type and optional precision, or names a user-defined type, which costs an extra
 * UdtInfoQuery. Precision comes from connection LOB limits, from fixed values for some types, from
 * the suggested_precision column, or from the number in the type name, tried in that order. Every
 * result is marked In with unknown nullability.
 */
using System.Data;
using System.Text.RegularExpressions;
using JdbcDriver.Backend.Contracts.Enums;
using SqlServerDriver.Backend.Jdbc.ResultSets.Row;
using SqlServerDriver.Backend.Jdbc.Statements.Parsing;
using SqlServerDriver.Backend.Sql.Queries;
using SqlServerDriver.Backend.Sql.Types;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Jdbc.Statements.Parameters.Retrieval;

internal class StatementParamsRetriever
{
    private readonly SqlServerConnection _connection;
    /// <summary>
    /// Group 1 takes text up to the first '(' or whitespace, and group 2 takes what follows an
    /// optional '(' up to ')' or whitespace. For example "nvarchar(max)" gives "nvarchar" and
    /// "max".
    /// </summary>
    private readonly Regex _typeNameRegex = new("([^(\\s]+)\\s*\\(?\\s*([^)\\s]*)\\s*\\)?");

    public StatementParamsRetriever(SqlServerConnection connection)
    {
        _connection = connection;
    }

    public IReadOnlyCollection<SqlServerStatementParameterMetadata> GetParamsMetadata(ParsedStatement parsedStatement,
        IReadOnlyList<SqlServerStatementParameter> parameters)
    {
        var parameterMetadata = new List<SqlServerStatementParameterMetadata>();

        // Markers are replaced using the bound parameters before the server is asked to describe
        // the statement.
        var sql = parsedStatement.ReplaceMarkers(parameters);
        // The query is disposed when the method returns, after every batch has been read.
        using var query = new StatementParametersQuery(_connection);

        var result = query.WithSql(sql).Execute();

        IReadOnlyCollection<SqlServerResultSetRow> batch;
        // Stops at the first empty batch; if the first batch is already empty, the result is an
        // empty list.
        do
        {
            batch = result.Next();
            for (var i = 0; i < batch.Count; i++)
                parameterMetadata.Add(Read(batch.ElementAt(i)));
        } while (batch.Count != 0);

        return parameterMetadata;
    }

    private int GetPrecision(SqlServerType sqlServerType, string? precisionFromTypeName, SqlServerResultSetRow row)
    {
        // LOB and NLOB sizes come from connection metadata and are checked before the row is
        // consulted.
        if (IsLob(sqlServerType, precisionFromTypeName))
            return _connection.Metadata.GetMaxLobSize();

        if (IsNLob(sqlServerType, precisionFromTypeName))
            return _connection.Metadata.GetMaxNLobSize();

        // Real, Float, UniqueIdentifier and Timestamp get fixed precisions that override whatever
        // the server suggests.
        if (sqlServerType.DbType == SqlDbType.Real)
            return 7;

        if (sqlServerType.DbType == SqlDbType.Float)
            return 15;

        if (sqlServerType.DbType == SqlDbType.UniqueIdentifier)
            return 16;

        if (sqlServerType.DbType == SqlDbType.Timestamp)
            return 8;

        // A null suggested_precision counts as 0.
        var suggestedPrecision = row.GetValue<byte?>("suggested_precision") ?? 0;

        // The type-name number is used only when the suggestion is 0. For example, suggestion 0
        // with "varchar(50)" gives 50, while suggestion 10 returns 10.
        if (suggestedPrecision == 0 && int.TryParse(precisionFromTypeName, out var parsed))
            return parsed;

        return suggestedPrecision;
    }

    private int GetScale(SqlServerResultSetRow row)
    {
        return row.GetValue<byte?>("suggested_scale") ?? 0;
    }

    private bool IsLob(SqlServerType sqlServerType, string? precision)
    {
        switch (sqlServerType.DbType)
        {
            case SqlDbType.VarChar:
            case SqlDbType.VarBinary:
                // VarChar and VarBinary count as LOBs only when the precision is "max", compared
                // case-insensitively, so "varchar(8000)" is not a LOB.
                return string.Equals(precision, "max", StringComparison.OrdinalIgnoreCase);
            case SqlDbType.Image:
            case SqlDbType.Text:
            case SqlDbType.Xml:
                return true;
            default:
                return false;
        }
    }

    private bool IsNLob(SqlServerType sqlServerType, string? precision)
    {
        switch (sqlServerType.DbType)
        {
            case SqlDbType.NVarChar:
                // NVarChar is an NLOB only with "max", compared case-insensitively; NText always
                // is.
                return string.Equals(precision, "max", StringComparison.OrdinalIgnoreCase);
            case SqlDbType.NText:
                return true;
            default:
                return false;
        }
    }

    private (string, string?) Parse(string typeNameWithPrecision)
    {
        // <type name>[(<precision>[, <scale>])]
        var match = _typeNameRegex.Match(typeNameWithPrecision);
        if (match.Success)
        {
            var typeName = match.Groups[1].Value;
            // Group 2 can match nothing, so for a bare "int" the precision is an empty string
            // rather than null, and int.TryParse later rejects it.
            var precision = match.Groups[2].Success ? match.Groups[2].Value : null;

            return (typeName, precision);
        }

        // Reached only when the input has no character outside '(' and whitespace, such as an
        // empty string; the null type name is then passed to SqlServerTypes.Of.
        return (null!, null);
    }

    private SqlServerStatementParameterMetadata? ProcessUDT(SqlServerResultSetRow row)
    {
        var typeName = row.GetValue<string>("suggested_user_type_name");

        using var udtInfoQuery = new UdtInfoQuery(_connection);
        // Only the first batch of UDT info is fetched, and only its first row is used below.
        var udtInfoRows = udtInfoQuery.WithUdtName(typeName).Execute().Next();

        if (udtInfoRows.Count > 0)
        {
            // A null max_length or scale becomes 0. max_length is passed in the same argument slot
            // that Read fills with precision.
            var length = udtInfoRows.ElementAt(0).GetValue<int?>("max_length") ?? 0;
            var scale = udtInfoRows.ElementAt(0).GetValue<int?>("scale") ?? 0;

            return new SqlServerStatementParameterMetadata(ParameterMode.In, SqlServerTypes.Of(typeName), length,
                scale, ParameterNullability.NullableUnknown);
        }

        // Returns null when the UDT info query finds no row for the type name.
        return null;
    }

    private SqlServerStatementParameterMetadata? Read(SqlServerResultSetRow row)
    {
        var typeNameWithPrecision = row.GetValue<string?>("suggested_system_type_name");
        if (typeNameWithPrecision == null)
            // UDT - User Defined Type
            return ProcessUDT(row);

        // For example "nvarchar(max)" gives type NVarChar with precision "max", which GetPrecision
        // maps to the connection's NLOB limit.
        var (typeName, precisionFromTypeName) = Parse(typeNameWithPrecision);
        var type = SqlServerTypes.Of(typeName);
        var precision = GetPrecision(type, precisionFromTypeName, row);
        var scale = GetScale(row);

        return new SqlServerStatementParameterMetadata(ParameterMode.In, type, precision, scale,
            ParameterNullability.NullableUnknown);
    }
}
