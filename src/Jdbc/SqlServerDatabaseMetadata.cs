/*
 * Answers JDBC-style metadata requests for a SQL Server connection. Most methods build one query
 * object per call, set its filters through chained With calls, and return the result set from
 * Execute to the caller without disposing it. GetUserName and GetMaxConnections run their query,
 * read the first column of the first row, and dispose the query before returning a plain value.
 * The server version, URL and the two LOB limits come from the connection or from fixed numbers
 * rather than from a query. Every query runs on the single connection passed to the constructor.
 */
using System.Linq;
using JdbcDriver.Backend.Contracts.Interfaces;
using JetBrains.Lifetimes;
using SqlServerDriver.Backend.Factories.Interfaces;
using SqlServerDriver.Backend.Sql.Queries;

namespace SqlServerDriver.Backend.Jdbc;

internal class SqlServerDatabaseMetadata : IJdbcDatabaseMetadata
{
    /// <summary>
    /// Shared by every query built here. It also supplies the default catalog for GetColumns, the
    /// server version numbers and the URL.
    /// </summary>
    private readonly SqlServerConnection _connection;

    private readonly LifetimeDefinition _lifetimeDefinition;
    private readonly IJdbcEntitiesFactory _entitiesFactory;

    /// <summary>
    /// The Factory delegate below takes only the lifetime definition, so whatever invokes it has to
    /// supply the connection and the entities factory.
    /// </summary>
    public SqlServerDatabaseMetadata(LifetimeDefinition lifetimeDefinition, SqlServerConnection connection, IJdbcEntitiesFactory entitiesFactory)
    {
        _connection = connection;
        _lifetimeDefinition = lifetimeDefinition;
        _entitiesFactory = entitiesFactory;
    }

    public IJdbcResultSet GetColumnPrivileges(string catalog, string schema, string table, string columnPattern)
    {
        return new ColumnPrivilegesQuery(_connection)
            .WithCatalog(catalog)
            .WithSchema(schema)
            .WithTable(table)
            .WithColumnPattern(columnPattern)
            .Execute();
    }

    /// <summary>
    /// Arguments reach the query unchanged. Unlike GetColumns, a null or empty pattern is not
    /// turned into "%" here.
    /// </summary>
    public IJdbcResultSet GetTables(string catalog, string schemaPattern, string tablePattern, string[] types)
    {
        return new TablesQuery(_connection)
            .WithTablePattern(tablePattern)
            .WithSchemaPattern(schemaPattern)
            .WithCatalog(catalog)
            .WithTypes(types)
            .Execute();
    }

    public IJdbcResultSet GetColumns(string catalog, string schemaPattern, string tablePattern, string columnPattern)
    {
        // Null or empty arguments are filled in before the query is built. The catalog falls back
        // to the connection's current catalog, and each pattern becomes "%", which matches
        // everything. For example, GetColumns(null, "", "Orders", null) searches the connection's
        // catalog across all schemas for every column of Orders. Sparse columns are always
        // included.
        return new TableColumnsQuery(_connection)
            .WithCatalog(string.IsNullOrEmpty(catalog) ? _connection.Catalog : catalog)
            .WithSchemaPattern(string.IsNullOrEmpty(schemaPattern) ? "%" : schemaPattern)
            .WithTableNamePattern(string.IsNullOrEmpty(tablePattern) ? "%" : tablePattern)
            .WithColumnNamePattern(string.IsNullOrEmpty(columnPattern) ? "%" : columnPattern)
            .WithSparseColumnsVisibility(true)
            .WithOdbcVersion("3")
            .Execute();
    }

    public IJdbcResultSet GetFunctions(string catalog, string schemaPattern, string functionNamePattern)
    {
        return new FunctionsQuery(_connection)
            .WithFunctionNamePattern(functionNamePattern)
            .WithSchemaPattern(schemaPattern)
            .WithCatalog(catalog)
            .Execute();
    }

    public IJdbcResultSet GetClientInfoProperties()
    {
        return new ClientInfoPropertiesQuery(_connection).Execute();
    }

    public IJdbcResultSet GetFunctionColumns(string catalog, string schemaPattern, string functionNamePattern, string columnNamePattern)
    {
        return new FunctionColumnsQuery(_connection)
            .WithCatalog(catalog)
            .WithSchemaPattern(schemaPattern)
            .WithFunctionNamePattern(functionNamePattern)
            .WithColumnNamePattern(columnNamePattern)
            .WithOdbcVersion("3")
            .Execute();
    }

    public IJdbcResultSet GetBestRowIdentifier(string catalog, string schema, string table, int scope, bool nullable)
    {
        // Uses the same query class as GetVersionColumns. The two differ in column type code ("R"
        // here, "V" there), and here the caller controls scope and nullability.
        return new BestRowIdentifierQuery(_connection).WithCatalog(catalog)
            .WithSchema(schema)
            .WithTable(table)
            .WithScope(scope)
            .WithNullability(nullable)
            .WithOdbcVersion("3")
            .WithColumnType("R")
            .Execute();
    }

    public IJdbcResultSet GetIndexInfo(string catalog, string schema, string table, bool unique, bool approximate)
    {
        // The index name pattern is fixed to "%", so every index on the table is considered. Only
        // the uniqueness and approximation flags narrow the result.
        return new IndexInfoQuery(_connection).WithCatalog(catalog)
            .WithSchema(schema)
            .WithTable(table)
            .WithUniqueness(unique)
            .WithApproximation(approximate)
            .WithIndexNamePattern("%")
            .Execute();
    }

    public IJdbcResultSet GetPrimaryKeys(string catalog, string schema, string table)
    {
        return new PrimaryKeysQuery(_connection).WithCatalog(catalog).WithSchema(schema).WithTable(table).Execute();
    }

    public IJdbcResultSet GetProcedures(string catalog, string schemaNamePattern, string procedureNamePattern)
    {
        return new StoredProceduresQuery(_connection).WithCatalog(catalog)
            .WithSchemaPattern(schemaNamePattern)
            .WithProcedureNamePattern(procedureNamePattern)
            .Execute();
    }

    public IJdbcResultSet GetProcedureColumns(string catalog, string schemaPattern, string procedureNamePattern, string columnNamePattern)
    {
        return new ProcedureColumnsQuery(_connection).WithCatalog(catalog)
            .WithSchemaPattern(schemaPattern)
            .WithProcedureNamePattern(procedureNamePattern)
            .WithColumnNamePattern(columnNamePattern)
            .WithOdbcVersion("3")
            .Execute();
    }

    public IJdbcResultSet GetPseudoColumns(string catalog, string schema, string tableNamePattern, string columnNamePattern)
    {
        return new PseudoColumnsQuery(_connection).Execute();
    }

    public IJdbcResultSet GetTableTypes()
    {
        return new TableTypesQuery(_connection).Execute();
    }

    public IJdbcResultSet GetTablePrivileges(string catalog, string schemaNamePattern, string tableNamePattern)
    {
        return new TablePrivilegesQuery(_connection).WithCatalog(catalog)
            .WithSchemaPattern(schemaNamePattern)
            .WithTableNamePattern(tableNamePattern)
            .Execute();
    }

    public IJdbcResultSet GetTypeInfo()
    {
        return new TypeInfoQuery(_connection).WithOdbcVersion("3").Execute();
    }

    public string? GetUserName()
    {
        // The using declaration disposes the query when the method returns, after the value has
        // already been read out of the row.
        using var getUserQuery = new UserQuery(_connection);
        var resultSetExecutionResult = getUserQuery.Execute();
        // Only the first batch returned by Next is read, and only its first row is used.
        var rows = resultSetExecutionResult.Next();

        // An empty result gives null instead of an exception from ElementAt.
        if (rows.Count == 0)
        {
            return null;
        }

        return rows.ElementAt(0).GetValue<string>(0);
    }

    public IJdbcResultSet GetVersionColumns(string catalog, string schema, string table)
    {
        // Scope is fixed at 1 and nullability at true, whatever the caller wants. Only catalog,
        // schema and table vary.
        return new BestRowIdentifierQuery(_connection).WithCatalog(catalog)
            .WithSchema(schema)
            .WithTable(table)
            .WithColumnType("V")
            .WithScope(1)
            .WithNullability(true)
            .WithOdbcVersion("3")
            .Execute();
    }

    public IJdbcResultSet GetSchemas(string catalog, string schemaNamePattern)
    {
        // Unlike the other queries, catalog and pattern go into the constructor rather than
        // through With calls.
        return new SchemasQuery(_connection, catalog, schemaNamePattern).Execute();
    }

    public string GetServerVersion()
    {
        // Read from the connection's ServerVersion; no query is issued from this method.
        return _connection.ServerVersion.FullVersion;
    }

    public IJdbcResultSet GetUDTs(string catalog, string schemaPattern, string typeNamePattern, int[] types)
    {
        return new UDTsQuery(_connection).Execute();
    }

    public IJdbcResultSet GetAttributes(string catalog, string schemaPattern, string typeNamePattern, string attributeNamePattern)
    {
        return new AttributesQuery(_connection).Execute();
    }

    public IJdbcResultSet GetSuperTables(string catalog, string schemaPattern, string tableNamePattern)
    {
        return new SuperTablesQuery(_connection).Execute();
    }

    public IJdbcResultSet GetSuperTypes(string catalog, string schemaPattern, string typeNamePattern)
    {
        return new SuperTypesQuery(_connection).Execute();
    }

    public IJdbcResultSet GetCrossReference(string parentCatalog, string parentSchema, string parentTable, string foreignCatalog, string foreignSchema, string foreignTable)
    {
        // Both sides of the key relation are passed separately: parent catalog, schema and table,
        // then foreign catalog, schema and table.
        return new CrossReferenceQuery(_connection).WithParentCatalogName(parentCatalog)
            .WithParentSchemaName(parentSchema)
            .WithParentTableName(parentTable)
            .WithForeignCatalogName(foreignCatalog)
            .WithForeignSchemaName(foreignSchema)
            .WithForeignTableName(foreignTable)
            .Execute();
    }

    public IJdbcResultSet GetExportedKeys(string parentCatalog, string parentSchema, string parentTable)
    {
        // Only the parent side is set, so the result lists keys in other tables that reference
        // this one.
        return new ExportedKeysQuery(_connection).WithParentCatalogName(parentCatalog)
            .WithParentSchemaName(parentSchema)
            .WithParentTableName(parentTable)
            .Execute();
    }

    public IJdbcResultSet GetImportedKeys(string foreignCatalog, string foreignSchema, string foreignTable)
    {
        // Only the foreign side is set, so the result lists keys this table uses to reference
        // others.
        return new ImportedKeysQuery(_connection).WithForeignCatalogName(foreignCatalog)
            .WithForeignSchemaName(foreignSchema)
            .WithForeignTableName(foreignTable)
            .Execute();
    }

    public int GetMaxLobSize()
    {
        // A fixed limit; nothing is asked of the server.
        return int.MaxValue;
    }

    public int GetMaxNLobSize()
    {
        // Also a fixed limit, equal to int.MaxValue / 2 under integer division.
        return 1073741823;
    }

    public int GetMaxConnections()
    {
        // Follows the same read-first-cell pattern as GetUserName, and the query is disposed when
        // the method returns.
        using var getMaxConnectionsQuery = new MaxConnectionsQuery(_connection);
        var resultSetExecutionResult = getMaxConnectionsQuery.Execute();
        var rows = resultSetExecutionResult.Next();

        if (rows.Count == 0)
        {
            // No rows gives 0.
            return 0;
        }

        // The cell is read as int?, so a NULL value also yields 0 through GetValueOrDefault.
        return rows.ElementAt(0).GetValue<int?>(0).GetValueOrDefault();
    }

    public int GetDatabaseMajorVersion()
    {
        return _connection.ServerVersion.MajorVersion;
    }

    public int GetDatabaseMinorVersion()
    {
        return _connection.ServerVersion.MinorVersion;
    }

    public IJdbcResultSet GetCatalogs()
    {
        return new DatabasesQuery(_connection).Execute();
    }

    public string GetUrl()
    {
        // The URL reported is the connection string held by the connection, not a value rebuilt
        // from parts.
        return _connection.ConnectionString;
    }

    /// <summary>
    /// Lets a caller create instances with only a lifetime definition; the remaining constructor
    /// arguments are resolved by whoever implements the delegate.
    /// </summary>
    internal delegate SqlServerDatabaseMetadata Factory(LifetimeDefinition lifetimeDefinition);
}
