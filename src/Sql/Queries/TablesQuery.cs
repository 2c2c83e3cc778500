/*
 * Prepares an sp_tables call for table listings. The four ? markers, at offsets 15, 18, 21 and 24,
 * are filled by setters that each write one positional parameter and return the same instance.
 */
using System.Data;
using System.Text;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class TablesQuery(SqlServerConnection connection) : PreparedQuery(connection, Query)
{
    private static readonly RdParsedStatement Query = new (
        "EXEC sp_tables ?, ?, ?, ?",
        [15, 18, 21, 24],
        new RdFullyQualifiedName("sp_tables"),
        false
    );

    public override string[] ColumnNames { get; } =
    [
        "TABLE_CAT",
        "TABLE_SCHEM",
        "TABLE_NAME",
        "TABLE_TYPE",
        "REMARKS",
    ];

    public TablesQuery WithTablePattern(string tablePattern)
    {
        Statement.GetParameter(0).SetValue(tablePattern, (int)SqlDbType.NVarChar);
        return this;
    }

    public TablesQuery WithSchemaPattern(string schemaPattern)
    {
        Statement.GetParameter(1).SetValue(schemaPattern, (int)SqlDbType.NVarChar);
        return this;
    }

    public TablesQuery WithCatalog(string catalog)
    {
        Statement.GetParameter(2).SetValue(catalog, (int)SqlDbType.NVarChar);
        return this;
    }

    /// <summary>
    /// Null or empty types send a null parameter. Otherwise each name is wrapped in doubled single
    /// quotes, the names are joined by commas, and the whole is enclosed in one more quote pair:
    /// ["TABLE", "VIEW"] becomes '''TABLE'',''VIEW'''.
    /// </summary>
    public TablesQuery WithTypes(string[] types)
    {
        StringBuilder? typesBuilder = null;
        if (types is not null && types.Length > 0)
        {
            typesBuilder = new StringBuilder("'");
            for (var i = 0; i < types.Length; i++)
            {
                if (i > 0)
                    typesBuilder.Append(',');

                typesBuilder.Append("''");
                typesBuilder.Append(types[i]);
                typesBuilder.Append("''");
            }

            typesBuilder.Append('\'');
        }

        Statement.GetParameter(3).SetValue(typesBuilder?.ToString(), (int)SqlDbType.NVarChar);
        return this;
    }
}
