/*
 * Builds the SQL text that lists schemas from sys.schemas, optionally in a named catalog and
 * filtered by a LIKE pattern, and returns it for BasicQuery to run. The catalog argument picks one
 * of three shapes. With null, user schemas report DB_NAME() as their catalog. With a name, they
 * report that name. With an empty string, the catalog is NULL and only the built-in schemas are
 * kept. In the first two shapes, built-in schemas always get a NULL catalog.
 */
using System;
using System.Text;
using SqlServerDriver.Backend.Jdbc;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class SchemasQuery : BasicQuery
{
    /// <summary>
    /// A parenthesised list that serves two purposes: it blanks the catalog of built-in schemas,
    /// and for an empty catalog it restricts the rows to those schemas.
    /// </summary>
    private const string PrebuiltSchemas =
        " ('dbo', 'guest','INFORMATION_SCHEMA','sys','db_owner', 'db_accessadmin', 'db_securityadmin', " +
        "'db_ddladmin'  ,'db_backupoperator','db_datareader','db_datawriter','db_denydatareader','db_denydatawriter') ";

    public override string[] ColumnNames { get; } = Array.Empty<string>();

    private readonly string _catalog;
    private readonly string _schemaNamePattern;

    public SchemasQuery(SqlServerConnection connection, string catalog, string schemaNamePattern)
        : base(connection, ChangeCatalog(catalog))
    {
        _catalog = catalog;
        _schemaNamePattern = schemaNamePattern;
    }

    protected override string GetQuery()
    {
        return GetSchemas(
            _catalog,
            _schemaNamePattern
        );
    }

    /// <summary>
    /// The pattern and the catalog name go into the text as quoted literals with single quotes
    /// doubled, not as bound parameters.
    /// </summary>
    private static string GetSchemas(string catalog, string schemaNamePattern)
    {
        // https://learn.microsoft.com/en-us/sql/relational-databases/system-catalog-views/sys-schemas-transact-sql?view=sql-server-ver16
        var from = "sys.schemas";
        var tableSchemaColumn = "sys.schemas.name";

        // Escape schemaNamePattern for use in a WHERE clause.
        schemaNamePattern = SqlStringUtils.Escape(schemaNamePattern)?.Replace("'", "''");

        if (catalog != null)
        {
            // The escaped catalog prefixes both the source and the schema column, so the query
            // reads that database's sys.schemas.
            var unquotedCatalogName = SqlStringUtils.EscapeSqlId(catalog);
            from = unquotedCatalogName + "." + from;
            tableSchemaColumn = unquotedCatalogName + "." + tableSchemaColumn;
        }

        var sqlQuery = new StringBuilder();

        sqlQuery.Append("Select ");
        sqlQuery.Append(tableSchemaColumn);
        sqlQuery.Append(" 'TABLE_SCHEM',");

        // For an empty string (as opposed to null), the catalog column is NULL on every row.
        if (catalog == string.Empty)
        {
            sqlQuery.Append(" NULL 'TABLE_CATALOG'");
        }
        else
        {
            sqlQuery.Append(" CASE WHEN ");
            sqlQuery.Append(tableSchemaColumn);
            sqlQuery.Append(" IN ");
            sqlQuery.Append(PrebuiltSchemas);
            sqlQuery.Append(" THEN null ELSE ");
            if (catalog == null)
            {
                // With no catalog given, user schemas report the current database name.
                sqlQuery.Append("DB_NAME()");
            }
            else
            {
                sqlQuery.Append('\'');
                sqlQuery.Append(catalog.Replace("'", "''"));
                sqlQuery.Append('\'');
            }

            sqlQuery.Append("END 'TABLE_CATALOG'");
        }

        sqlQuery.Append(" FROM ");
        sqlQuery.Append(from);

        const char singleQuote = '\'';

        // An empty catalog adds the IN filter on built-in schemas and joins it to any LIKE filter
        // with AND, giving WHERE col LIKE '<pattern>' AND col IN (...).
        if (string.Empty.Equals(catalog))
        {
            if (schemaNamePattern != null)
            {
                sqlQuery.Append(" WHERE ");
                sqlQuery.Append(tableSchemaColumn);
                sqlQuery.Append(" LIKE ");
                sqlQuery.Append(singleQuote);
                sqlQuery.Append(schemaNamePattern);
                sqlQuery.Append(singleQuote);
                sqlQuery.Append(" AND ");
            }
            else
            {
                sqlQuery.Append(" WHERE ");
            }

            sqlQuery.Append(tableSchemaColumn);
            sqlQuery.Append(" IN ");
            sqlQuery.Append(PrebuiltSchemas);
        }
        else
        {
            if (schemaNamePattern != null)
            {
                sqlQuery.Append(" WHERE ");
                sqlQuery.Append(tableSchemaColumn);
                sqlQuery.Append(" LIKE ");
                sqlQuery.Append(singleQuote);
                sqlQuery.Append(schemaNamePattern);
                sqlQuery.Append(singleQuote);
            }
        }

        // ORDER BY TABLE_CATALOG,TABLE_SCHEM
        sqlQuery.Append(" ORDER BY 2,1");

        return sqlQuery.ToString();
    }
}
