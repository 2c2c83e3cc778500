// Stand-in SQL Server (not SQL Server): stored procedures, EXEC, RPC requests and prepared statements.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer.StandIn;

/// <summary>A parameter of an RPC request; an output one is sent back with its final value.</summary>
internal sealed class RpcParameter(string name, bool output, SqlType type, object? value)
{
    public string Name { get; } = name;
    public bool Output { get; } = output;
    public SqlType Type { get; } = type;
    public object? Value { get; set; } = value;
}

/// <summary>A declared parameter of a procedure or of a prepared statement.</summary>
internal sealed record Parameter(string Name, SqlType Type, bool Output, string? Default);

internal sealed partial class Engine
{
    internal static readonly (string name, long id)[] Schemas =
    [
        ("dbo", 1), ("guest", 2), ("INFORMATION_SCHEMA", 3), ("sys", 4), ("db_owner", 16384), ("db_accessadmin", 16385),
        ("db_securityadmin", 16386), ("db_ddladmin", 16387), ("db_backupoperator", 16389), ("db_datareader", 16390),
        ("db_datawriter", 16391), ("db_denydatareader", 16392), ("db_denydatawriter", 16393)
    ];

    private static readonly string[] WellKnownProcedures =
    [
        "", "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute", "sp_cursorprepexec", "sp_cursorunprepare",
        "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose", "sp_executesql", "sp_prepare", "sp_execute", "sp_prepexec",
        "sp_prepexecrpc", "sp_unprepare"
    ];

    internal static List<Parameter> ParseParameters(string text)
    {
        text = text.Trim();
        if (text.StartsWith('(') && text.EndsWith(')'))
            text = text[1..^1];
        return SqlText.SplitList(text).Select(p =>
        {
            var m = Regex.Match(p, @"^(@\w+)\s+(?:AS\s+)?(.+?)(?:\s*=\s*(.+?))?(\s+OUT(?:PUT)?)?(?:\s+READONLY)?$", Options);
            return new Parameter(m.Groups[1].Value, SqlType.Parse(m.Groups[2].Value), m.Groups[4].Success,
                m.Groups[3].Success ? m.Groups[3].Value : null);
        }).ToList();
    }

    private void CreateProcedure(string name, string parameters, string body, Scope scope, TdsWriter w)
    {
        name = SqlText.LastPart(name);
        using var command = _db.CreateCommand();
        command.CommandText = "INSERT INTO __procedures VALUES ($n, $p, $b)";
        command.Parameters.AddWithValue("$n", name);
        command.Parameters.AddWithValue("$p", parameters.Trim());
        command.Parameters.AddWithValue("$b", body);
        try
        {
            command.ExecuteNonQuery();
        }
        catch (SqliteException)
        {
            throw new ServerError(2714, $"There is already an object named '{name}' in the database.");
        }

        Done(scope, w);
    }

    internal (string name, List<Parameter> parameters, string body)? FindProcedure(string name)
    {
        using var command = _db.CreateCommand();
        command.CommandText = "SELECT name, parameters, body FROM __procedures WHERE name = $n";
        command.Parameters.AddWithValue("$n", name);
        using var reader = command.ExecuteReader();
        return reader.Read() ? (reader.GetString(0), ParseParameters(reader.GetString(1)), reader.GetString(2)) : null;
    }

    /// <summary>EXEC [@ret =] name args, where an argument is [@name =] value [OUTPUT].</summary>
    private void Exec(string name, string argumentText, string? returnVariable, Scope scope, TdsWriter w)
    {
        var procedure = SqlText.LastPart(name);
        var arguments = SqlText.SplitList(argumentText)
            .Select(a => Regex.Match(a, @"^(?:(@\w+)\s*=\s*)?(.*?)(\s+OUT(?:PUT)?)?$", Options))
            .Select(m => (name: m.Groups[1].Success ? m.Groups[1].Value : null, expression: m.Groups[2].Value, output: m.Groups[3].Success))
            .ToList();
        var values = arguments
            .Select(a => new RpcParameter(a.name ?? "", a.output, SqlType.NVarCharMax,
                a.expression.Equals("DEFAULT", StringComparison.OrdinalIgnoreCase) ? null : Evaluate(a.expression, scope)))
            .ToList();

        var status = Call(procedure.ToLowerInvariant(), values, scope, w);
        for (var i = 0; i < arguments.Count; i++)
            if (arguments[i].output && Regex.IsMatch(arguments[i].expression, @"^@\w+$"))
                scope.Variables[arguments[i].expression] = values[i].Value;
        if (returnVariable is not null)
            scope.Variables[returnVariable] = status ?? 0;
    }

    public void ExecuteRpc(TdsReader r, TdsWriter w)
    {
        var length = r.UShort();
        var name = length == 0xFFFF ? WellKnownProcedures[r.UShort()] : r.Chars(length);
        // The RPC option flags are read and ignored, unlike SQL Server, which acts on them (for
        // example WITH RECOMPILE).
        r.UShort();
        var parameters = new List<RpcParameter>();
        var scope = new Scope { DoneToken = 0xFF };
        int? status = null;
        try
        {
            while (!r.AtEnd)
            {
                var parameterName = r.BVarChar();
                var flags = r.Byte();
                var type = SqlType.ReadTypeInfo(r);
                parameters.Add(new RpcParameter(parameterName, (flags & 0x01) != 0, type, type.ReadValue(r)));
            }

            status = Call(SqlText.LastPart(name).ToLowerInvariant(), parameters, scope, w);
        }
        catch (Exception e)
        {
            var (number, message) = Errors.Map(e, _db);
            w.Message(true, number, 1, 16, message);
            w.Done(TdsWriter.DoneError | TdsWriter.DoneMore, 0, 0, 0xFF);
        }
        finally
        {
            DropTableVariables();
        }

        if (status is not null)
            w.ReturnStatus(status.Value);
        for (var i = 0; i < parameters.Count; i++)
            if (parameters[i].Output)
                w.ReturnValue((ushort)i, parameters[i].Name, parameters[i].Type, parameters[i].Value);
        w.Done(0, 0, 0, 0xFE);
    }

    /// <summary>Runs a system procedure or a stored one; answers its return status.</summary>
    private int? Call(string procedure, List<RpcParameter> arguments, Scope scope, TdsWriter w)
    {
        object? Argument(int i) => i < arguments.Count ? arguments[i].Value : null;
        switch (procedure)
        {
            case "sp_prepare":
                var handle = _databases.NextHandle();
                _prepared[handle] = (Values.ToText(Argument(2)!), Values.ToText(Argument(1) ?? ""));
                arguments[0].Value = handle;
                return 0;
            case "sp_execute":
                if (!_prepared.TryGetValue(Convert.ToInt32(Argument(0)), out var prepared))
                    throw new ServerError(8179, $"Could not find prepared statement with handle {Argument(0)}.");
                Execute(prepared.sql, prepared.parameters, arguments.Skip(1).ToList(), scope, w);
                return 0;
            case "sp_unprepare":
                _prepared.Remove(Convert.ToInt32(Argument(0)));
                Done(scope, w);
                return 0;
        }

        if (CursorProcedure(procedure, arguments, scope, w) || CatalogProcedure(procedure, arguments, scope, w))
            return 0;

        var found = FindProcedure(procedure) ?? throw new ServerError(2812, $"Could not find stored procedure '{procedure}'.");
        var inner = new Scope { DoneToken = 0xFF, Capture = scope.Capture };
        // each parameter's argument: the one named after it, else the unnamed one at its position
        var bound = found.parameters.Select((parameter, i) =>
            arguments.FirstOrDefault(a => a.Name.Equals(parameter.Name, StringComparison.OrdinalIgnoreCase))
            ?? (i < arguments.Count && arguments[i].Name.Length == 0 ? arguments[i] : null)).ToList();
        for (var i = 0; i < found.parameters.Count; i++)
        {
            var parameter = found.parameters[i];
            var argument = bound[i];
            // An OUTPUT parameter with no default that gets no argument starts as NULL here,
            // whereas SQL Server raises error 201 for it like any other parameter.
            inner.Variables[parameter.Name] = argument is not null ? argument.Value
                : parameter.Default is not null ? Evaluate(parameter.Default, inner)
                : parameter.Output ? null
                : throw new ServerError(201, $"Procedure or function '{found.name}' expects parameter '{parameter.Name}', which was not supplied.");
        }

        Run(found.body, inner, w);
        for (var i = 0; i < found.parameters.Count; i++)
        {
            var parameter = found.parameters[i];
            // An argument marked OUTPUT for a parameter not declared OUTPUT just keeps its value
            // here, whereas SQL Server raises error 8162.
            if (parameter.Output && bound[i] is { Output: true } argument)
                argument.Value = inner.Variables[parameter.Name];
        }

        return inner.ReturnValue ?? 0;
    }

    /// <summary>Runs a prepared statement with its parameters bound by name, or by position where unnamed.</summary>
    private void Execute(string sql, string definition, List<RpcParameter> arguments, Scope scope, TdsWriter w)
    {
        var declared = definition.Trim().Length == 0 ? [] : ParseParameters(definition);
        var names = arguments.Select((a, i) => a.Name.Length > 0 ? a.Name : declared[i].Name).ToList();
        for (var i = 0; i < arguments.Count; i++)
            scope.Variables[names[i]] = arguments[i].Value;
        Run(sql, scope, w);
        for (var i = 0; i < arguments.Count; i++)
            if (arguments[i].Output)
                arguments[i].Value = scope.Variables[names[i]];
    }

    private void RefreshSystemViews()
    {
        using var command = _db.CreateCommand();
        // sys.databases and sys.schemas get only a few of SQL Server's columns, and
        // sys.configurations holds just the 'user connections' row.
        command.CommandText = """
            DROP TABLE IF EXISTS sys.databases; CREATE TABLE sys.databases(name sysname, database_id int);
            DROP TABLE IF EXISTS sys.schemas; CREATE TABLE sys.schemas(name sysname, schema_id int, principal_id int);
            DROP TABLE IF EXISTS sys.configurations;
            CREATE TABLE sys.configurations(configuration_id int, name nvarchar(35), value int, minimum int, maximum int, value_in_use int);
            INSERT INTO sys.configurations VALUES (103, 'user connections', 0, 0, 32767, 0);
            """;
        command.ExecuteNonQuery();
        foreach (var (name, id) in _databases.All)
            Insert("sys.databases", name, id);
        foreach (var (name, id) in Schemas)
            Insert("sys.schemas", name, id, id < 16384 ? 1 : id);
        RefreshCatalogViews();
    }

    private void Insert(string table, params object?[] values)
    {
        using var command = _db.CreateCommand();
        command.CommandText = $"INSERT INTO {table} VALUES ({string.Join(", ", values.Select((_, i) => "$v" + i))})";
        for (var i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("$v" + i, Values.ToStorage(values[i]) ?? DBNull.Value);
        command.ExecuteNonQuery();
    }
}
