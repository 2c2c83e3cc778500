/*
 * Builds a prepared call to sp_stored_procedures for procedure metadata, filled through fluent
 * setters that each write one positional parameter and return the same instance.
 */
using System.Data;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.Queries;

/// <summary>
/// The 2 given to ChangeCatalog is the index of the catalog parameter that WithCatalog sets.
/// </summary>
internal class StoredProceduresQuery(SqlServerConnection connection) : PreparedQuery(connection, Query, PreparedQuery.ChangeCatalog(2))
{
    /// <summary>
    /// The list holds the character offset of each ? in the text: 26, 29 and 32. Changing the text
    /// means updating the offsets.
    /// </summary>
    private static readonly RdParsedStatement Query = new (
        "EXEC sp_stored_procedures ?, ?, ?",
        [26, 29, 32],
        new RdFullyQualifiedName("sp_stored_procedures"),
        false
    );

    public override string[] ColumnNames { get; } =
    [
        "PROCEDURE_CAT",
        "PROCEDURE_SCHEM",
        "PROCEDURE_NAME",
        "NUM_INPUT_PARAMS",
        "NUM_OUTPUT_PARAMS",
        "NUM_RESULT_SETS",
        "REMARKS",
        "PROCEDURE_TYPE",
    ];

    public StoredProceduresQuery WithProcedureNamePattern(string procedureNamePattern)
    {
        Statement.GetParameter(0).SetValue(procedureNamePattern.Escape(), (int)SqlDbType.NVarChar);
        return this;
    }

    public StoredProceduresQuery WithSchemaPattern(string schemaPattern)
    {
        Statement.GetParameter(1).SetValue(schemaPattern.Escape(), (int)SqlDbType.NVarChar);
        return this;
    }

    public StoredProceduresQuery WithCatalog(string catalog)
    {
        Statement.GetParameter(2).SetValue(catalog, (int)SqlDbType.NVarChar);
        return this;
    }
}
