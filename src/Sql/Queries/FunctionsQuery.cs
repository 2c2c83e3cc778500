/*
 * Lists stored procedures in a catalog that match a name pattern and a schema pattern, using
 * sp_stored_procedures. The three placeholders are bound in the procedure's argument order (name,
 * owner, qualifier), and the results are renamed to the FUNCTION_* columns.
 */
using System.Collections.Generic;
using System.Data;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class FunctionsQuery : PreparedQuery
{
    /// <summary>
    /// "EXEC sp_stored_procedures " is 26 characters, so the '?' positions are 26, 29 and 32.
    /// </summary>
    private static readonly RdParsedStatement Query = new RdParsedStatement("EXEC sp_stored_procedures ?, ?, ?",
        new List<int> {26, 29, 32});

    public override string[] ColumnNames { get; } =
     {
         "FUNCTION_CAT",
         "FUNCTION_SCHEM",
         "FUNCTION_NAME",
         "NUM_INPUT_PARAMS",
         "NUM_OUTPUT_PARAMS",
         "NUM_RESULT_SETS",
         "REMARKS",
         "FUNCTION_TYPE"
     };

    /// <summary>
    /// Parameter 2 is the catalog, which the catalog handler reads during execution.
    /// </summary>
    public FunctionsQuery(SqlServerConnection connection)
        : base(connection, Query, ChangeCatalog(2))
    {
    }

    public FunctionsQuery WithFunctionNamePattern(string functionNamePattern)
    {
        Statement.GetParameter(0)
            .SetValue(SqlStringUtils.Escape(functionNamePattern), (int)SqlDbType.NVarChar);
        return this;
    }

    public FunctionsQuery WithSchemaPattern(string schemaPattern)
    {
        Statement.GetParameter(1)
            .SetValue(SqlStringUtils.Escape(schemaPattern), (int)SqlDbType.NVarChar);
        return this;
    }

    public FunctionsQuery WithCatalog(string catalog)
    {
        Statement.GetParameter(2).SetValue(catalog, (int)SqlDbType.NVarChar);
        return this;
    }
}
