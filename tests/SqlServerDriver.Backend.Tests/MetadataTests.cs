using System.Data;
using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Interfaces;
using JdbcDriver.Backend.Contracts.Models;
using Xunit;

namespace SqlServerDriver.Backend.Tests;

/// <summary>Database metadata on a schema of two tables joined by a foreign key, an index and a procedure.</summary>
public sealed class MetadataSchema : IDisposable
{
    /// <summary>
    /// The order is required: orders references customers, the index needs orders, and the
    /// procedure reads orders. The fixture has its own StandIn, so no other test class's tables
    /// show up in the metadata.
    /// </summary>
    public MetadataSchema()
    {
        StandIn = new StandIn();
        Connection = StandIn.Connect();
        Connection.Run("CREATE TABLE customers(id int NOT NULL PRIMARY KEY, code nchar(4), name nvarchar(50) NOT NULL, stamp rowversion)");
        Connection.Run("CREATE TABLE orders(id int NOT NULL PRIMARY KEY, customer_id int REFERENCES customers(id) ON DELETE CASCADE, total decimal(10,2))");
        Connection.Run("CREATE INDEX ix_orders_customer ON orders(customer_id)");
        Connection.Run("CREATE PROCEDURE order_total @id int, @total decimal(10,2) OUTPUT AS SET @total = (SELECT total FROM orders WHERE id = @id); RETURN 0");
        Metadata = Connection.Metadata;
    }

    public StandIn StandIn { get; }
    public IJdbcConnection Connection { get; }
    public IJdbcDatabaseMetadata Metadata { get; }

    public void Dispose()
    {
        Connection.Close();
        StandIn.Dispose();
    }
}

public class MetadataTests(MetadataSchema schema) : IClassFixture<MetadataSchema>
{
    private readonly IJdbcDatabaseMetadata _metadata = schema.Metadata;

    /// <summary>
    /// Reads every row and then closes the result set, so the server-side result is not left open
    /// between the calls of a test.
    /// </summary>
    private static List<object?[]> Rows(IJdbcResultSet resultSet)
    {
        var rows = resultSet.Rows();
        resultSet.Close();
        return rows;
    }

    /// <summary>
    /// Looks up the column by its label instead of by position. The assert gives a readable failure
    /// in place of the -1 that FindIndex returns for a missing label.
    /// </summary>
    private static List<object?> Column(IJdbcResultSet resultSet, string label)
    {
        var index = resultSet.ColumnsMetadata.ToList().FindIndex(c => c.ColumnLabel == label);
        Assert.True(index >= 0, $"no column {label}");
        return Rows(resultSet).Select(r => r[index]).ToList();
    }

    [Fact]
    public void CatalogsSchemasTablesAndTableTypes()
    {
        // The name arguments are LIKE patterns: "d%" matches dbo, and "ord%" matches orders but
        // not customers. The table types come back sorted.
        Assert.Contains("master", Column(_metadata.GetCatalogs(), "TABLE_CAT"));
        Assert.Contains("dbo", Column(_metadata.GetSchemas(null!, "d%"), "TABLE_SCHEM"));
        Assert.Equal(["orders"], Column(_metadata.GetTables(null!, null!, "ord%", null!), "TABLE_NAME"));
        Assert.Equal(["customers", "orders"], Column(_metadata.GetTables(null!, "dbo", "%", ["TABLE"]), "TABLE_NAME"));
        Assert.Empty(Rows(_metadata.GetTables(null!, "dbo", "%", ["VIEW"])));
        Assert.Equal(["SYSTEM TABLE", "TABLE", "VIEW"], Column(_metadata.GetTableTypes(), "TABLE_TYPE"));
    }

    [Fact]
    public void Columns_GiveJdbcTypeCodes()
    {
        var resultSet = _metadata.GetColumns(null!, null!, "customers", null!);
        var columns = resultSet.ColumnsMetadata.Select(c => c.ColumnLabel).ToList();
        var rows = Rows(resultSet);

        Assert.Equal(["id", "code", "name", "stamp"], rows.Select(r => r[columns.IndexOf("COLUMN_NAME")]));
        // These are the java.sql.Types codes: 4 INTEGER, -15 NCHAR, -9 NVARCHAR and -2 BINARY, the
        // last for the rowversion column.
        Assert.Equal([(short)4, (short)-15, (short)-9, (short)-2], rows.Select(r => r[columns.IndexOf("DATA_TYPE")]));
        Assert.Equal(["NO", "YES", "NO", "YES"], rows.Select(r => r[columns.IndexOf("IS_NULLABLE")]));
        // For nvarchar(50) the column size is 50, counted in characters.
        Assert.Equal(50, rows[2][columns.IndexOf("COLUMN_SIZE")]);
    }

    [Fact]
    public void KeysIndexesAndSpecialColumns()
    {
        Assert.Equal(["id"], Column(_metadata.GetPrimaryKeys(null!, null!, "orders"), "COLUMN_NAME"));
        Assert.Equal(["customer_id"], Column(_metadata.GetImportedKeys(null!, null!, "orders"), "FKCOLUMN_NAME"));
        Assert.Equal(["orders"], Column(_metadata.GetExportedKeys(null!, null!, "customers"), "FKTABLE_NAME"));
        var cross = _metadata.GetCrossReference(null!, null!, "customers", null!, null!, "orders");
        // DELETE_RULE 0 is DatabaseMetaData.importedKeyCascade, matching the ON DELETE CASCADE on
        // orders.customer_id.
        Assert.Equal([0], Column(cross, "DELETE_RULE"));
        // unique false asks for all indexes, not only the unique ones, so the non-unique
        // ix_orders_customer must be listed.
        Assert.Contains("ix_orders_customer", Column(_metadata.GetIndexInfo(null!, null!, "orders", false, true), "INDEX_NAME"));
        // Scope 1 is bestRowTransaction. The primary key id is the best row identifier.
        Assert.Equal(["id"], Column(_metadata.GetBestRowIdentifier(null!, null!, "customers", 1, true), "COLUMN_NAME"));
        // The rowversion column is the one that changes on every update, so it is the only version
        // column.
        Assert.Equal(["stamp"], Column(_metadata.GetVersionColumns(null!, null!, "customers"), "COLUMN_NAME"));
    }

    [Fact]
    public void Privileges_AreTheLoginsOnEverything()
    {
        var tablePrivileges = Rows(_metadata.GetTablePrivileges(null!, null!, "orders"));
        var columnPrivileges = Column(_metadata.GetColumnPrivileges(null!, null!, "orders", "total"), "PRIVILEGE");

        // Column 4 of a table-privilege row is GRANTEE. Every privilege is granted to the login,
        // "tester".
        Assert.Equal(5, tablePrivileges.Count);
        Assert.All(tablePrivileges, r => Assert.Equal("tester", r[4]));
        // The column privileges for total are these four, sorted.
        Assert.Equal(["INSERT", "REFERENCES", "SELECT", "UPDATE"], columnPrivileges);
    }

    [Fact]
    public void ProceduresFunctionsAndTypes()
    {
        // The name is reported with a ";1" suffix, the procedure number, and GetFunctions lists
        // the procedure too.
        Assert.Equal(["order_total;1"], Column(_metadata.GetProcedures(null!, null!, "order%"), "PROCEDURE_NAME"));
        Assert.Equal(["order_total;1"], Column(_metadata.GetFunctions(null!, null!, "order%"), "FUNCTION_NAME"));
        // The return value comes first, then the parameters in declared order.
        Assert.Equal(["@RETURN_VALUE", "@id", "@total"], Column(_metadata.GetProcedureColumns(null!, null!, "order_total", null!), "COLUMN_NAME"));
        // "@%" matches all three. Skip(1) drops the return value, leaving @id as INTEGER (4) and
        // @total as DECIMAL (3).
        Assert.Equal([(short)4, (short)3], Column(_metadata.GetFunctionColumns(null!, null!, "order_total", "@%"), "DATA_TYPE").Skip(1));
        // Column 0 of a type-info row is TYPE_NAME and column 1 is DATA_TYPE. A repeated type name
        // would make ToDictionary throw.
        var types = Rows(_metadata.GetTypeInfo()).ToDictionary(r => (string)r[0]!, r => r[1]);
        Assert.Equal((short)4, types["int"]);
        Assert.Equal((short)-15, types["nchar"]);
        // The SQL Server float maps to DOUBLE, code 8.
        Assert.Equal((short)8, types["float"]);
    }

    [Fact]
    public void EmptyMetadata_HasItsColumnsAndNoRows()
    {
        IJdbcResultSet[] empty =
        [
            _metadata.GetUDTs(null!, null!, null!, null!), _metadata.GetAttributes(null!, null!, null!, null!),
            _metadata.GetSuperTables(null!, null!, null!), _metadata.GetSuperTypes(null!, null!, null!),
            _metadata.GetPseudoColumns(null!, null!, null!, null!), _metadata.GetClientInfoProperties()
        ];

        // These are the JDBC column counts for getUDTs, getAttributes, getSuperTables,
        // getSuperTypes, getPseudoColumns and getClientInfoProperties, in that order.
        Assert.Equal([7, 21, 4, 6, 12, 4], empty.Select(r => r.ColumnsCount));
        Assert.All(empty, r => Assert.Empty(Rows(r)));
    }

    [Fact]
    public void ServerFacts()
    {
        Assert.Equal("tester", _metadata.GetUserName());
        Assert.StartsWith("16.00.", _metadata.GetServerVersion());
        Assert.Equal((16, 0), (_metadata.GetDatabaseMajorVersion(), _metadata.GetDatabaseMinorVersion()));
        Assert.Equal(32767, _metadata.GetMaxConnections());
        Assert.Contains("127.0.0.1", _metadata.GetUrl());
    }

    [Fact]
    public void ParameterMetadata_OfPreparedAndCallableStatements()
    {
        var prepared = schema.Connection.Prepare("SELECT id FROM customers WHERE name = ? AND id > ?");
        // The parsed call's first marker is the return value, and the other two are the
        // procedure's @id and @total.
        var call = schema.Connection.CreateCallableStatement(Jdbc.Parsed("EXEC ? = order_total ?, ?", new RdFullyQualifiedName("order_total"), true),
            JdbcResultSetType.ForwardOnly, JdbcResultSetConcurrency.ReadOnly, schema.Connection.Holdability, 0, 0, 100, FetchDirection.Forward, 0);

        var markers = prepared.GetParameterMetadata().ToList();
        var parameters = call.GetParameterMetadata().ToList();

        // The markers are typed from what they are compared with: name gives nvarchar with
        // precision 50, and id gives int with precision 10.
        Assert.Equal([("nvarchar", 50), ("int", 10)], markers.Select(m => (m.TypeName, m.Precision)));
        // An OUTPUT parameter is reported as InOut, not Out.
        Assert.Equal([ParameterMode.ReturnValue, ParameterMode.In, ParameterMode.InOut], parameters.Select(p => p.Direction));
        Assert.Equal([(int)SqlDbType.Int, (int)SqlDbType.Int, (int)SqlDbType.Decimal], parameters.Select(p => p.SqlType));
    }
}
