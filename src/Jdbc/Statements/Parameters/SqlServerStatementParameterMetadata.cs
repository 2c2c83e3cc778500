/*
 * Fixed description of one statement parameter, built from its direction, nullability, precision,
 * scale and a SqlServerType whose DbType, name and signedness are copied into the properties at
 * construction.
 */
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Interfaces;
using SqlServerDriver.Backend.Sql.Types;

namespace SqlServerDriver.Backend.Jdbc.Statements.Parameters;

internal class SqlServerStatementParameterMetadata : IJdbcStatementParameterMetadata
{
    public SqlServerStatementParameterMetadata(
        ParameterMode direction,
        SqlServerType sqlServerType,
        int precision,
        int scale,
        ParameterNullability isNullable,
        string? name = null)
    {
        // Name stays null when the caller omits it.
        Name = name;
        Direction = direction;
        // The DbType enum is exposed as its integer code.
        SqlType = (int)sqlServerType.DbType;
        TypeName = sqlServerType.Name;
        IsSigned = sqlServerType.IsSigned;
        Precision = precision;
        Scale = scale;
        IsNullable = isNullable;
    }

    public string? Name { get; }

    public ParameterMode Direction { get; }

    public int SqlType { get; }

    public string TypeName { get; }

    public int Precision { get; }

    public int Scale { get; }

    public ParameterNullability IsNullable { get; }

    public bool IsSigned { get; }
}
