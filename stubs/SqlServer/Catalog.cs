// Stand-in SQL Server (not SQL Server): catalog procedures (sp_tables, sp_columns_100, sp_pkeys, sp_fkeys, ...)
// and catalog views, computed from the SQLite schema of the current database.
using System.Text.RegularExpressions;

namespace SqlServer.StandIn;

internal sealed partial class Engine
{
    private static readonly string[] TablePrivileges = ["DELETE", "INSERT", "REFERENCES", "SELECT", "UPDATE"];

    /// <summary>SQL Server's LIKE: % and _ wildcards, [...] classes, case-insensitive; a null pattern matches all.</summary>
    internal static bool Like(string? value, string? pattern)
    {
        if (pattern is null)
            return true;
        if (value is null)
            return false;
        var regex = new System.Text.StringBuilder("^");
        for (var i = 0; i < pattern.Length; i++)
        {
            var c = pattern[i];
            var close = c == '[' ? pattern.IndexOf(']', i + 1) : -1;
            if (close > i)
            {
                var set = pattern[(i + 1)..close];
                regex.Append(set.Length == 1 ? Regex.Escape(set) : "[" + set.Replace("\\", "\\\\") + "]");
                i = close;
            }
            else
                regex.Append(c switch { '%' => ".*", '_' => ".", _ => Regex.Escape(c.ToString()) });
        }

        return Regex.IsMatch(value, regex.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }

    private static Column Col(string name, string type) => new(name, SqlType.Parse(type));

    private List<(string name, bool view)> Tables()
    {
        var tables = new List<(string, bool)>();
        using var command = _db.CreateCommand();
        command.CommandText = "SELECT name, type FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT IN ('__procedures', 'sqlite_sequence') AND substr(name, 1, 7) <> 'sqlite_' ORDER BY name";
        using var reader = command.ExecuteReader();
        while (reader.Read())
            tables.Add((reader.GetString(0), reader.GetString(1) == "view"));
        return tables;
    }

    private List<object?[]> Pragma(string pragma, string argument) =>
        Query($"SELECT * FROM {pragma}('{argument.Replace("'", "''")}')", new Scope(), out _, false).Rows;

    /// <summary>Columns of a table: name, declared type, not null, default.</summary>
    private List<(string name, SqlType type, bool notNull, string? defaultValue)> TableColumns(string table) =>
        Pragma("pragma_table_info", table)
            .Select(r => ((string)r[1]!, SqlType.Parse(r[2] as string is { Length: > 0 } t ? t : "nvarchar(max)"), Convert.ToInt64(r[3]) != 0, r[4] as string))
            .ToList();

    /// <summary>The ODBC description of a type, as the catalog procedures give it.</summary>
    private static (short odbc, string name, int? precision, int? length, short? scale, short? radix, byte tds) Describe(SqlType type)
    {
        var max = type.IsMax;
        // Types outside this list, such as xml or text, are described as an nvarchar(max)-like
        // type under their own name instead of with their own SQL Server description.
        return type.Name switch
        {
            "bit" => (-7, "bit", 1, 1, null, null, 50),
            "tinyint" => (-6, "tinyint", 3, 1, 0, 10, 38),
            "smallint" => (5, "smallint", 5, 2, 0, 10, 38),
            "int" => (4, "int", 10, 4, 0, 10, 38),
            "bigint" => (-5, "bigint", 19, 8, 0, 10, 38),
            "decimal" => (3, "decimal", type.Precision, type.Precision + 2, type.Scale, 10, 106),
            "numeric" => (2, "numeric", type.Precision, type.Precision + 2, type.Scale, 10, 108),
            "money" => (3, "money", 19, 21, 4, 10, 110),
            "smallmoney" => (3, "smallmoney", 10, 12, 4, 10, 110),
            "float" => (6, "float", 53, 8, null, 2, 109),
            "real" => (7, "real", 24, 4, null, 2, 109),
            "char" => (1, "char", type.Length, type.Length, null, null, 47),
            "varchar" => (12, "varchar", max ? int.MaxValue : type.Length, max ? int.MaxValue : type.Length, null, null, 39),
            "nchar" => (-8, "nchar", type.Length, type.Length * 2, null, null, 47),
            "nvarchar" => (-9, "nvarchar", max ? 1073741823 : type.Length, max ? int.MaxValue : type.Length * 2, null, null, 39),
            "binary" => (-2, "binary", type.Length, type.Length, null, null, 45),
            "varbinary" => (-3, "varbinary", max ? int.MaxValue : type.Length, max ? int.MaxValue : type.Length, null, null, 37),
            "date" => (91, "date", 10, 6, null, null, 0),
            "time" => (92, "time", 8 + (type.Scale > 0 ? type.Scale + 1 : 0), 16, type.Scale, null, 0),
            "datetime" => (93, "datetime", 23, 16, 3, null, 111),
            "smalldatetime" => (93, "smalldatetime", 16, 16, 0, null, 111),
            "datetime2" => (93, "datetime2", 19 + (type.Scale > 0 ? type.Scale + 1 : 0), 16, type.Scale, null, 0),
            "datetimeoffset" => (-155, "datetimeoffset", 26 + (type.Scale > 0 ? type.Scale + 1 : 0), 20, type.Scale, null, 0),
            "uniqueidentifier" => (-11, "uniqueidentifier", 36, 16, null, null, 37),
            _ => (-9, type.Name, 1073741823, int.MaxValue, null, null, 39)
        };
    }

    private bool CatalogProcedure(string procedure, List<RpcParameter> arguments, Scope scope, TdsWriter w)
    {
        string? Text(int i) => i < arguments.Count && arguments[i].Value is { } value ? Values.ToText(value) : null;
        var database = _database;
        ResultSet result;
        switch (procedure)
        {
            case "sp_tables":
                var types = Text(3) is { } typeList
                    ? typeList.Split('\'', ',').Select(t => t.Trim()).Where(t => t.Length > 0).ToHashSet(StringComparer.OrdinalIgnoreCase)
                    : null;
                // Only the database's own tables and views are listed, all under owner dbo and
                // with null REMARKS, whereas SQL Server's sp_tables also returns the system views
                // in the sys and INFORMATION_SCHEMA schemas.
                result = new ResultSet([Col("TABLE_QUALIFIER", "sysname"), Col("TABLE_OWNER", "sysname"), Col("TABLE_NAME", "sysname"), Col("TABLE_TYPE", "varchar(32)"), Col("REMARKS", "varchar(254)")],
                    Tables().Where(t => Like(t.name, Text(0)) && Like("dbo", Text(1)) && (types is null || types.Contains(t.view ? "VIEW" : "TABLE")))
                        .OrderBy(t => t.view ? 1 : 0).ThenBy(t => t.name)
                        .Select(t => new object?[] { database, "dbo", t.name, t.view ? "VIEW" : "TABLE", null }).ToList());
                break;
            case "sp_columns_100" or "sp_columns":
                result = new ResultSet([
                    Col("TABLE_QUALIFIER", "sysname"), Col("TABLE_OWNER", "sysname"), Col("TABLE_NAME", "sysname"), Col("COLUMN_NAME", "sysname"),
                    Col("DATA_TYPE", "smallint"), Col("TYPE_NAME", "sysname"), Col("PRECISION", "int"), Col("LENGTH", "int"), Col("SCALE", "smallint"),
                    Col("RADIX", "smallint"), Col("NULLABLE", "smallint"), Col("REMARKS", "varchar(254)"), Col("COLUMN_DEF", "nvarchar(4000)"),
                    Col("SQL_DATA_TYPE", "smallint"), Col("SQL_DATETIME_SUB", "smallint"), Col("CHAR_OCTET_LENGTH", "int"), Col("ORDINAL_POSITION", "int"),
                    Col("IS_NULLABLE", "varchar(254)"), Col("SS_IS_SPARSE", "smallint"), Col("SS_IS_COLUMN_SET", "smallint"), Col("SS_IS_COMPUTED", "smallint"),
                    Col("SS_IS_IDENTITY", "smallint"), Col("SS_UDT_CATALOG_NAME", "nvarchar(128)"), Col("SS_UDT_SCHEMA_NAME", "nvarchar(128)"),
                    Col("SS_UDT_ASSEMBLY_TYPE_NAME", "nvarchar(max)"), Col("SS_XML_SCHEMACOLLECTION_CATALOG_NAME", "nvarchar(128)"),
                    Col("SS_XML_SCHEMACOLLECTION_SCHEMA_NAME", "nvarchar(128)"), Col("SS_XML_SCHEMACOLLECTION_NAME", "nvarchar(128)"), Col("SS_DATA_TYPE", "tinyint")
                ], []);
                foreach (var (table, _) in Tables().Where(t => Like(t.name, Text(0)) && Like("dbo", Text(1))))
                foreach (var (column, position) in TableColumns(table).Select((c, i) => (c, i + 1)).Where(c => Like(c.c.name, Text(3))))
                {
                    var d = Describe(column.type);
                    var octets = column.type.IsString || column.type.IsBinary ? d.length : null;
                    result.Rows.Add([database, "dbo", table, column.name, d.odbc, d.name, d.precision, d.length, d.scale, d.radix,
                        column.notNull ? 0 : 1, null, column.defaultValue, d.odbc, null, octets, position, column.notNull ? "NO" : "YES",
                        0, 0, 0, 0, null, null, null, null, null, null, d.tds]);
                }
                break;
            case "sp_pkeys":
                // PK_NAME is always PK_ followed by the table name, whereas SQL Server reports the
                // constraint's actual name, which is often a generated one.
                result = new ResultSet([Col("TABLE_QUALIFIER", "sysname"), Col("TABLE_OWNER", "sysname"), Col("TABLE_NAME", "sysname"), Col("COLUMN_NAME", "sysname"), Col("KEY_SEQ", "smallint"), Col("PK_NAME", "sysname")],
                    Tables().Where(t => Like(t.name, Text(0)) && Like("dbo", Text(1)))
                        .SelectMany(t => Errors.PrimaryKey(_db, t.name).Select((c, i) => new object?[] { database, "dbo", t.name, c, i + 1, "PK_" + t.name }))
                        .ToList());
                break;
            case "sp_fkeys":
                // FK_NAME and PK_NAME are built from table names and SQLite's key id instead of
                // being the declared constraint names that SQL Server reports.
                result = new ResultSet([
                    Col("PKTABLE_QUALIFIER", "sysname"), Col("PKTABLE_OWNER", "sysname"), Col("PKTABLE_NAME", "sysname"), Col("PKCOLUMN_NAME", "sysname"),
                    Col("FKTABLE_QUALIFIER", "sysname"), Col("FKTABLE_OWNER", "sysname"), Col("FKTABLE_NAME", "sysname"), Col("FKCOLUMN_NAME", "sysname"),
                    Col("KEY_SEQ", "smallint"), Col("UPDATE_RULE", "smallint"), Col("DELETE_RULE", "smallint"), Col("FK_NAME", "sysname"),
                    Col("PK_NAME", "sysname"), Col("DEFERRABILITY", "smallint")
                ], ForeignKeys()
                    .Where(k => Like(k.pkTable, Text(0)) && Like(k.fkTable, Text(3)) && Like("dbo", Text(1)) && Like("dbo", Text(4)))
                    .OrderBy(k => k.fkTable).ThenBy(k => k.name).ThenBy(k => k.seq)
                    .Select(k => new object?[] { database, "dbo", k.pkTable, k.pkColumn, database, "dbo", k.fkTable, k.fkColumn, k.seq,
                        OdbcRule(k.onUpdate), OdbcRule(k.onDelete), k.name, "PK_" + k.pkTable, 7 })
                    .ToList());
                break;
            case "sp_statistics_100" or "sp_statistics":
                result = new ResultSet([
                    Col("TABLE_QUALIFIER", "sysname"), Col("TABLE_OWNER", "sysname"), Col("TABLE_NAME", "sysname"), Col("NON_UNIQUE", "smallint"),
                    Col("INDEX_QUALIFIER", "sysname"), Col("INDEX_NAME", "sysname"), Col("TYPE", "smallint"), Col("SEQ_IN_INDEX", "smallint"),
                    Col("COLUMN_NAME", "sysname"), Col("COLLATION", "char(1)"), Col("CARDINALITY", "int"), Col("PAGES", "int"), Col("FILTER_CONDITION", "varchar(128)")
                ], []);
                foreach (var (table, _) in Tables().Where(t => !t.view && Like(t.name, Text(0)) && Like("dbo", Text(1))))
                {
                    var count = Query($"SELECT count(*) FROM [{table}]", new Scope(), out _, false).Rows[0][0];
                    // PAGES is always 0 and FILTER_CONDITION is always null, whereas SQL Server
                    // reports the page count and the predicates of filtered indexes.
                    result.Rows.Add([database, "dbo", table, null, null, null, 0, null, null, null, count, 0, null]);
                    foreach (var index in Pragma("pragma_index_list", table).OrderBy(i => (string)i[3]! == "pk" ? 0 : 1).ThenBy(i => (string)i[1]!))
                    {
                        var unique = Convert.ToInt64(index[2]) != 0;
                        var name = IndexName(table, index);
                        if ((Text(4) == "Y" && !unique) || !Like(name, Text(3)))
                            continue;
                        foreach (var column in Pragma("pragma_index_info", (string)index[1]!))
                            result.Rows.Add([database, "dbo", table, unique ? 0 : 1, table, name, (string)index[3]! == "pk" ? 1 : 3,
                                Convert.ToInt32(column[0]) + 1, column[2], "A", count, 0, null]);
                    }
                }
                break;
            case "sp_special_columns_100" or "sp_special_columns":
                result = new ResultSet([Col("SCOPE", "smallint"), Col("COLUMN_NAME", "sysname"), Col("DATA_TYPE", "smallint"), Col("TYPE_NAME", "sysname"),
                    Col("PRECISION", "int"), Col("LENGTH", "int"), Col("SCALE", "smallint"), Col("PSEUDO_COLUMN", "smallint")], []);
                var table0 = Tables().FirstOrDefault(t => Like(t.name, Text(0))).name;
                if (table0 is not null)
                {
                    var key = Errors.PrimaryKey(_db, table0);
                    var versionColumns = Regex.Matches(CreateSql(table0), @"[\[""]?(\w+)[\]""]?\s+(?:timestamp|rowversion)\b", RegexOptions.IgnoreCase).Select(m => m.Groups[1].Value).ToList();
                    foreach (var column in TableColumns(table0).Where(c => (Text(3) == "V" ? versionColumns : key).Contains(c.name, StringComparer.OrdinalIgnoreCase)))
                    {
                        var d = Describe(column.type);
                        result.Rows.Add([Text(3) == "V" ? null : Text(4) == "C" ? 0 : 1, column.name, d.odbc, d.name, d.precision, d.length, d.scale, 1]);
                    }
                }
                break;
            case "sp_stored_procedures":
                // Only procedures created in this database are listed, whereas SQL Server's
                // sp_stored_procedures also returns system procedures such as sp_tables.
                result = new ResultSet([Col("PROCEDURE_QUALIFIER", "sysname"), Col("PROCEDURE_OWNER", "sysname"), Col("PROCEDURE_NAME", "nvarchar(134)"),
                        Col("NUM_INPUT_PARAMS", "int"), Col("NUM_OUTPUT_PARAMS", "int"), Col("NUM_RESULT_SETS", "int"), Col("REMARKS", "varchar(254)"), Col("PROCEDURE_TYPE", "smallint")],
                    Procedures().Where(p => Like(p, Text(0)) && Like("dbo", Text(1)))
                        .Select(p => new object?[] { database, "dbo", p + ";1", -1, -1, -1, null, 2 }).ToList());
                break;
            case "sp_sproc_columns_100" or "sp_sproc_columns":
                result = new ResultSet([
                    Col("PROCEDURE_QUALIFIER", "sysname"), Col("PROCEDURE_OWNER", "sysname"), Col("PROCEDURE_NAME", "nvarchar(134)"), Col("COLUMN_NAME", "sysname"),
                    Col("COLUMN_TYPE", "smallint"), Col("DATA_TYPE", "smallint"), Col("TYPE_NAME", "sysname"), Col("PRECISION", "int"), Col("LENGTH", "int"),
                    Col("SCALE", "smallint"), Col("RADIX", "smallint"), Col("NULLABLE", "smallint"), Col("REMARKS", "varchar(254)"), Col("COLUMN_DEF", "nvarchar(4000)"),
                    Col("SQL_DATA_TYPE", "smallint"), Col("SQL_DATETIME_SUB", "smallint"), Col("CHAR_OCTET_LENGTH", "int"), Col("ORDINAL_POSITION", "int"),
                    Col("IS_NULLABLE", "varchar(254)"), Col("SS_DATA_TYPE", "tinyint")
                ], []);
                foreach (var name in Procedures().Where(p => Like(p, Text(0)) && Like("dbo", Text(1))))
                {
                    var parameters = FindProcedure(name)!.Value.parameters;
                    var all = new List<(string name, SqlType type, short kind)> { ("@RETURN_VALUE", SqlType.Int, 5) };
                    all.AddRange(parameters.Select(p => (p.Name, p.Type, p.Output ? (short)2 : (short)1)));
                    foreach (var ((parameter, type, kind), position) in all.Select((p, i) => (p, i)).Where(p => Like(p.p.name, Text(3))))
                    {
                        var d = Describe(type);
                        result.Rows.Add([database, "dbo", name + ";1", parameter, kind, d.odbc, d.name, d.precision, d.length, d.scale, d.radix,
                            kind == 5 ? 0 : 1, null, null, d.odbc, null, type.IsString || type.IsBinary ? d.length : null, position, kind == 5 ? "NO" : "YES", d.tds]);
                    }
                }
                break;
            case "sp_datatype_info_100" or "sp_datatype_info":
                var dataType = arguments.FirstOrDefault(a => a.Name.Length == 0 || a.Name.Equals("@data_type", StringComparison.OrdinalIgnoreCase))
                    ?.Value is { } requested ? Convert.ToInt32(Values.ToNumber(requested)) : 0;
                result = new ResultSet([
                    Col("TYPE_NAME", "sysname"), Col("DATA_TYPE", "smallint"), Col("PRECISION", "int"), Col("LITERAL_PREFIX", "varchar(32)"),
                    Col("LITERAL_SUFFIX", "varchar(32)"), Col("CREATE_PARAMS", "varchar(32)"), Col("NULLABLE", "smallint"), Col("CASE_SENSITIVE", "smallint"),
                    Col("SEARCHABLE", "smallint"), Col("UNSIGNED_ATTRIBUTE", "smallint"), Col("MONEY", "smallint"), Col("AUTO_INCREMENT", "smallint"),
                    Col("LOCAL_TYPE_NAME", "sysname"), Col("MINIMUM_SCALE", "smallint"), Col("MAXIMUM_SCALE", "smallint"), Col("SQL_DATA_TYPE", "smallint"),
                    Col("SQL_DATETIME_SUB", "smallint"), Col("NUM_PREC_RADIX", "int"), Col("INTERVAL_PRECISION", "smallint"), Col("USERTYPE", "smallint")
                ], []);
                // Only these 24 types are reported, whereas SQL Server's sp_datatype_info also
                // lists others such as text, ntext, image, xml, sql_variant and the identity
                // variants.
                foreach (var declared in new[] { "bit", "tinyint", "smallint", "int", "bigint", "decimal(38,0)", "numeric(38,0)", "money", "smallmoney", "float", "real",
                             "char(8000)", "varchar(8000)", "nchar(4000)", "nvarchar(4000)", "binary(8000)", "varbinary(8000)", "date", "time", "datetime",
                             "smalldatetime", "datetime2", "datetimeoffset", "uniqueidentifier" })
                {
                    var type = SqlType.Parse(declared);
                    var d = Describe(type);
                    if (dataType != 0 && d.odbc != dataType)
                        continue;
                    var quoted = type.IsString || d.odbc is 91 or 92 or 93 or -155 or -11;
                    var createParams = type.IsString || type.IsBinary ? "max length" : type.Name is "decimal" or "numeric" ? "precision,scale" : null;
                    result.Rows.Add([d.name, d.odbc, d.precision, quoted ? (type.IsUnicode ? "N'" : "'") : type.IsBinary ? "0x" : null, quoted ? "'" : null,
                        createParams, 1, type.IsString ? 0 : 0, 3, d.radix is null ? null : type.Name is "tinyint" ? 1 : 0,
                        type.Name is "money" or "smallmoney" ? 1 : 0, type.IsInteger || type.Name is "decimal" or "numeric" ? 0 : null,
                        d.name, d.scale, type.Name is "decimal" or "numeric" ? 38 : d.scale, d.odbc, null, d.radix, null, 0]);
                }
                result.Rows.Sort((a, b) => Convert.ToInt32(a[1]).CompareTo(Convert.ToInt32(b[1])));
                break;
            case "sp_table_privileges":
                // Every table reports all five privileges as granted by dbo to the session user
                // and grantable, regardless of any permissions, whereas SQL Server reports the
                // grants actually in place.
                result = new ResultSet([Col("TABLE_QUALIFIER", "sysname"), Col("TABLE_OWNER", "sysname"), Col("TABLE_NAME", "sysname"), Col("GRANTOR", "sysname"),
                        Col("GRANTEE", "sysname"), Col("PRIVILEGE", "varchar(32)"), Col("IS_GRANTABLE", "varchar(3)")],
                    Tables().Where(t => Like(t.name, Text(0)) && Like("dbo", Text(1)))
                        .SelectMany(t => TablePrivileges.Select(p => new object?[] { database, "dbo", t.name, "dbo", _user, p, "YES" })).ToList());
                break;
            case "sp_column_privileges":
                result = new ResultSet([Col("TABLE_QUALIFIER", "sysname"), Col("TABLE_OWNER", "sysname"), Col("TABLE_NAME", "sysname"), Col("COLUMN_NAME", "sysname"),
                        Col("GRANTOR", "sysname"), Col("GRANTEE", "sysname"), Col("PRIVILEGE", "varchar(32)"), Col("IS_GRANTABLE", "varchar(3)")],
                    Tables().Where(t => Like(t.name, Text(0)) && Like("dbo", Text(1)))
                        .SelectMany(t => TableColumns(t.name).Where(c => Like(c.name, Text(3))).OrderBy(c => c.name)
                            .SelectMany(c => TablePrivileges.Where(p => p != "DELETE").Select(p => new object?[] { database, "dbo", t.name, c.name, "dbo", _user, p, "YES" })))
                        .ToList());
                break;
            case "sp_describe_undeclared_parameters":
                // Types come from matching the text with regular expressions rather than from
                // compiling the query as SQL Server does, suggested_system_type_id is always 0,
                // and a parameter with no matching column is suggested as nvarchar(4000).
                result = new ResultSet([Col("parameter_ordinal", "int"), Col("name", "sysname"), Col("suggested_system_type_id", "int"),
                    Col("suggested_system_type_name", "nvarchar(256)"), Col("suggested_max_length", "smallint"), Col("suggested_precision", "tinyint"),
                    Col("suggested_scale", "tinyint"), Col("suggested_user_type_id", "int"), Col("suggested_user_type_name", "sysname"),
                    Col("suggested_is_input", "bit"), Col("suggested_is_output", "bit")], []);
                var sql = Text(0) ?? "";
                foreach (var (parameter, ordinal) in SqlText.Variables(sql).Select((p, i) => (p, i + 1)))
                {
                    var type = ParameterType(sql, parameter);
                    var d = Describe(type);
                    result.Rows.Add([ordinal, parameter, 0, type.ToString(), d.length, type.Name is "decimal" or "numeric" ? type.Precision : d.radix is null ? 0 : d.precision,
                        type.Scale, null, null, true, false]);
                }
                break;
            default:
                return false;
        }

        Emit(result, scope, w);
        return true;
    }

    private string CreateSql(string table) =>
        Query($"SELECT sql FROM main.sqlite_master WHERE name = '{table.Replace("'", "''")}'", new Scope(), out _, false).Rows[0][0] as string ?? "";

    private static string IndexName(string table, object?[] index) => (string)index[3]! switch
    {
        "pk" => "PK_" + table,
        "u" => "UQ_" + table + "_" + index[0],
        _ => (string)index[1]!
    };

    private List<string> Procedures() =>
        Query("SELECT name FROM main.__procedures ORDER BY name", new Scope(), out _, false).Rows.Select(r => (string)r[0]!).ToList();

    private static short OdbcRule(string action) => action.ToUpperInvariant() switch
    {
        "CASCADE" => 0,
        "SET NULL" => 2,
        "SET DEFAULT" => 4,
        _ => 1
    };

    private static int ReferentialAction(string action) => action.ToUpperInvariant() switch
    {
        "CASCADE" => 1,
        "SET NULL" => 2,
        "SET DEFAULT" => 3,
        _ => 0
    };

    private List<(string name, string fkTable, string fkColumn, string pkTable, string pkColumn, int seq, string onUpdate, string onDelete)> ForeignKeys()
    {
        var keys = new List<(string, string, string, string, string, int, string, string)>();
        foreach (var (table, _) in Tables().Where(t => !t.view))
        foreach (var row in Pragma("pragma_foreign_key_list", table))
        {
            var pkTable = (string)row[2]!;
            var seq = Convert.ToInt32(row[1]);
            var pkColumn = row[4] as string ?? Errors.PrimaryKey(_db, pkTable).ElementAtOrDefault(seq) ?? "";
            keys.Add(($"FK_{table}_{pkTable}_{row[0]}", table, (string)row[3]!, pkTable, pkColumn, seq + 1, (string)row[5]!, (string)row[6]!));
        }

        return keys;
    }

    /// <summary>sys.foreign_keys and sys.assembly_types, for the statements that read them.</summary>
    private void RefreshCatalogViews()
    {
        using var command = _db.CreateCommand();
        // Both views are created with only a few of SQL Server's columns, object ids come from
        // each table's position in the sorted table list, and sys.assembly_types stays empty,
        // whereas SQL Server lists built-in CLR types such as geography there.
        command.CommandText = """
            DROP TABLE IF EXISTS sys.foreign_keys;
            CREATE TABLE sys.foreign_keys(name sysname, object_id int, schema_id int, parent_object_id int, referenced_object_id int,
                delete_referential_action tinyint, update_referential_action tinyint);
            DROP TABLE IF EXISTS sys.assembly_types;
            CREATE TABLE sys.assembly_types(name sysname, max_length smallint, precision tinyint, scale tinyint, is_nullable bit);
            """;
        command.ExecuteNonQuery();
        var tables = Tables().Select(t => t.name).ToList();
        foreach (var key in ForeignKeys().Where(k => k.seq == 1))
            Insert("sys.foreign_keys", key.name, tables.IndexOf(key.fkTable) + 1000, 1, tables.IndexOf(key.fkTable) + 1,
                tables.IndexOf(key.pkTable) + 1, ReferentialAction(key.onDelete), ReferentialAction(key.onUpdate));
    }

    /// <summary>The type a parameter marker takes from the column it is compared with, assigned to or inserted into.</summary>
    private SqlType ParameterType(string sql, string parameter)
    {
        var tables = Regex.Matches(sql, @"\b(?:FROM|JOIN|UPDATE|INTO)\s+([\w.\[\]]+)", RegexOptions.IgnoreCase)
            .Select(m => SqlText.LastPart(m.Groups[1].Value)).ToList();
        var columns = tables.Where(t => Tables().Any(x => x.name.Equals(t, StringComparison.OrdinalIgnoreCase)))
            .SelectMany(TableColumns).ToList();
        var p = Regex.Escape(parameter);
        var compared = Regex.Match(sql, @"([\w\]]+)\s*(?:=|<>|!=|<=|>=|<|>|\bLIKE\b)\s*" + p + @"\b", RegexOptions.IgnoreCase);
        if (!compared.Success)
            compared = Regex.Match(sql, p + @"\s*(?:=|<>|!=|<=|>=|<|>)\s*([\w\[]+)", RegexOptions.IgnoreCase);
        var name = compared.Success ? compared.Groups[1].Value.Trim('[', ']') : null;
        var insert = Regex.Match(sql, @"INSERT\s+INTO\s+([\w.\[\]]+)\s*(?:\(([^)]*)\))?\s*VALUES\s*\(([^)]*)\)", RegexOptions.IgnoreCase);
        if (name is null && insert.Success)
        {
            var values = SqlText.SplitList(insert.Groups[3].Value);
            var index = values.FindIndex(v => v.Equals(parameter, StringComparison.OrdinalIgnoreCase));
            var targets = insert.Groups[2].Success
                ? SqlText.SplitList(insert.Groups[2].Value).Select(SqlText.Unquote).ToList()
                : TableColumns(SqlText.LastPart(insert.Groups[1].Value)).Select(c => c.name).ToList();
            name = index >= 0 && index < targets.Count ? targets[index] : null;
        }

        return columns.FirstOrDefault(c => c.name.Equals(name, StringComparison.OrdinalIgnoreCase)).type ?? SqlType.NVarChar(4000);
    }
}
