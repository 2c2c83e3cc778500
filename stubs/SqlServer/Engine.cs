// Stand-in SQL Server (not SQL Server): one session's T-SQL, run on SQLite.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer.StandIn;

/// <summary>An error answered as SQL Server does: number and message, severity 16.</summary>
internal sealed class ServerError(int number, string message) : Exception(message)
{
    public int Number { get; } = number;
}

/// <summary>The rows of one result set.</summary>
internal sealed class ResultSet(List<Column> columns, List<object?[]> rows)
{
    public List<Column> Columns { get; } = columns;
    public List<object?[]> Rows { get; } = rows;
}

/// <summary>The variables of a batch or procedure, and where its result sets go.</summary>
internal sealed class Scope
{
    public Dictionary<string, object?> Variables { get; init; } = new(StringComparer.OrdinalIgnoreCase);
    public byte DoneToken { get; init; } = 0xFD;
    public List<object?[]>? Capture { get; init; }
    public int? ReturnValue { get; set; }
}

internal sealed partial class Engine : IDisposable
{
    private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    private readonly Databases _databases;
    private readonly Session _session;
    private readonly string _user;
    private readonly Dictionary<string, string> _tableVariables = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<int, (string sql, string parameters)> _prepared = new();
    private SqliteConnection _db;
    private string _database;
    private int _rowCount;
    private int _textSize = -1;
    private bool _implicitTransactions;
    private bool _inTransaction;

    public Engine(Databases databases, string database, string user, Session session)
    {
        _databases = databases;
        _session = session;
        _user = user;
        _database = database;
        _db = Open(database);
    }

    public void Dispose() => _db.Dispose();

    private SqliteConnection Open(string database)
    {
        var connection = _databases.Open(database);
        // schema_name() always gives dbo and schema_id() always gives 1, whatever the user's
        // default schema is, unlike in SQL Server.
        connection.CreateFunction("schema_name", () => "dbo");
        connection.CreateFunction("schema_name", (long id) => Schemas.FirstOrDefault(s => s.id == id).name);
        connection.CreateFunction("schema_id", () => 1L);
        connection.CreateFunction("schema_id", (string? name) =>
            Schemas.Where(s => s.name.Equals(name, StringComparison.OrdinalIgnoreCase)).Select(s => (long?)s.id).FirstOrDefault());
        connection.CreateFunction("db_name", () => _database);
        connection.CreateFunction("system_user", () => _user);
        connection.CreateFunction("getdate", () => Values.ToStorage(DateTime.Now));
        connection.CreateFunction("like", (string? pattern, string? value) => Like(value, pattern));
        Run(connection, "PRAGMA foreign_keys = ON; ATTACH DATABASE ':memory:' AS sys");
        return connection;
    }

    private static void Run(SqliteConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    public void ExecuteBatch(string sql, TdsWriter w)
    {
        try
        {
            Run(sql, new Scope(), w);
        }
        finally
        {
            DropTableVariables();
        }

        w.Done(0, 0, 0);
    }

    /// <summary>Runs statements; an error ends its statement only, as in SQL Server.</summary>
    private void Run(string text, Scope scope, TdsWriter w)
    {
        var create = Regex.Match(text.Trim(), @"^CREATE\s+PROC(?:EDURE)?\s+(\S+)\s*(.*?)\s*\bAS\b\s*(.*)$", Options);
        var statements = create.Success ? [text] : SqlText.Split(text);
        foreach (var statement in statements)
        {
            if (_session.AttentionPending || scope.ReturnValue is not null)
                return;
            try
            {
                if (create.Success)
                    CreateProcedure(create.Groups[1].Value, create.Groups[2].Value, create.Groups[3].Value, scope, w);
                else
                    Statement(statement, scope, w);
            }
            catch (Exception e)
            {
                var (number, message) = Errors.Map(e, _db);
                // Every error goes out with state 1 and severity 16, and the next statement still
                // runs, whereas SQL Server uses each error's own state and severity and aborts the
                // whole batch on some errors, such as conversion failures.
                w.Message(true, number, 1, 16, message);
                w.Done(TdsWriter.DoneError | TdsWriter.DoneMore, 0, 0, scope.DoneToken);
            }
        }
    }

    private void Done(Scope scope, TdsWriter w, ushort command = 0, long count = -1) =>
        w.Done((ushort)(TdsWriter.DoneMore | (count >= 0 ? TdsWriter.DoneCount : 0)), command, Math.Max(count, 0), scope.DoneToken);

    private void Statement(string statement, Scope scope, TdsWriter w)
    {
        Match m;
        // Only IF @@TRANCOUNT > 0 and IF @@TRANCOUNT = 0 before a transaction statement are
        // handled here; any other IF statement falls through to SQLite.
        if ((m = Regex.Match(statement, @"^IF\s+@@TRANCOUNT\s*([>=])\s*0\s+(.*)$", Options)).Success)
        {
            var rest = m.Groups[2].Value;
            if (m.Groups[1].Value == ">")
            {
                if (_inTransaction)
                    Transaction(rest);
            }
            else
                Transaction(_inTransaction ? Regex.Match(rest, @"SAVE\s+TRAN.*$", Options).Value : rest);
            Done(scope, w);
        }
        else if (Transaction(statement))
            Done(scope, w);
        else if ((m = Regex.Match(statement, @"^SET\s+(@\w+)\s*=\s*(.*)$", Options)).Success)
        {
            scope.Variables[m.Groups[1].Value] = Evaluate(m.Groups[2].Value, scope);
            Done(scope, w);
        }
        else if ((m = Regex.Match(statement, @"^SET\s+(\w+(?:\s+\w+)*?)\s+(ON|OFF|-?\d+|READ\s+\w+|REPEATABLE\s+READ|SERIALIZABLE|SNAPSHOT)\s*$", Options)).Success)
        {
            Set(m.Groups[1].Value.ToUpperInvariant(), m.Groups[2].Value.ToUpperInvariant());
            Done(scope, w);
        }
        else if ((m = Regex.Match(statement, @"^USE\s+(.+)$", Options)).Success)
            Use(SqlText.Unquote(m.Groups[1].Value), scope, w);
        else if ((m = Regex.Match(statement, @"^CREATE\s+DATABASE\s+(.+)$", Options)).Success)
        {
            var name = SqlText.Unquote(m.Groups[1].Value);
            if (!_databases.Create(name))
                throw new ServerError(1801, $"Database '{name}' already exists. Choose a different database name.");
            Done(scope, w);
        }
        else if ((m = Regex.Match(statement, @"^DECLARE\s+(@\w+)\s+(?:AS\s+)?TABLE\s*(\(.*\))$", Options)).Success)
        {
            var table = "tv_" + m.Groups[1].Value[1..] + "_" + _databases.NextHandle();
            Run(_db, $"CREATE TEMP TABLE {table} {SqlText.ToSqlite(m.Groups[2].Value, _tableVariables, 0)}");
            _tableVariables[m.Groups[1].Value] = table;
            Done(scope, w);
        }
        else if ((m = Regex.Match(statement, @"^DECLARE\s+(@\w+)\s+[\w\s(),]+?(?:=\s*(.*))?$", Options)).Success)
        {
            scope.Variables[m.Groups[1].Value] = m.Groups[2].Success ? Evaluate(m.Groups[2].Value, scope) : null;
            Done(scope, w);
        }
        else if ((m = Regex.Match(statement, @"^INSERT\s+(?:INTO\s+)?(\S+)\s+(EXEC(?:UTE)?\s+.*)$", Options)).Success)
            InsertExec(m.Groups[1].Value, m.Groups[2].Value, scope, w);
        else if ((m = Regex.Match(statement, @"^EXEC(?:UTE)?\s+(?:(@\w+)\s*=\s*)?([\w.\[\]#]+)\s*(.*)$", Options)).Success)
            Exec(m.Groups[2].Value, m.Groups[3].Value, m.Groups[1].Success ? m.Groups[1].Value : null, scope, w);
        else if ((m = Regex.Match(statement, @"^PRINT\s+(.*)$", Options)).Success)
        {
            w.Message(false, 0, 1, 0, Values.ToText(Evaluate(m.Groups[1].Value, scope) ?? ""));
            Done(scope, w);
        }
        else if ((m = Regex.Match(statement, @"^RAISERROR\s*\((.*)\)\s*(WITH\s+\w+)?$", Options)).Success)
            RaiseError(SqlText.SplitList(m.Groups[1].Value), scope, w);
        else if ((m = Regex.Match(statement, @"^WAITFOR\s+DELAY\s+'([^']*)'$", Options)).Success)
        {
            var until = DateTime.UtcNow + TimeSpan.Parse(m.Groups[1].Value);
            while (DateTime.UtcNow < until && !_session.AttentionPending)
                Thread.Sleep(10);
            Done(scope, w);
        }
        else if ((m = Regex.Match(statement, @"^RETURN\b\s*(.*)$", Options)).Success)
            scope.ReturnValue = m.Groups[1].Value.Length > 0 ? Convert.ToInt32(Values.ToNumber(Evaluate(m.Groups[1].Value, scope)!)) : 0;
        else
            Sql(statement, scope, w);
    }

    /// <summary>BEGIN TRAN, COMMIT, ROLLBACK [TRAN name], SAVE TRAN name, and the savepoint form the driver sends.</summary>
    private bool Transaction(string statement)
    {
        Match m;
        if (Regex.IsMatch(statement, @"^BEGIN\s+BEGIN\s+TRAN.*?END\s+SAVE\s+TRAN", Options))
        {
            Begin();
            statement = Regex.Match(statement, @"SAVE\s+TRAN.*$", Options).Value;
        }

        if (Regex.IsMatch(statement, @"^BEGIN\s+TRAN(SACTION)?\s*$", Options))
            Begin();
        else if (Regex.IsMatch(statement, @"^COMMIT(\s+TRAN(SACTION)?)?(\s+WORK)?\s*$", Options))
        {
            // COMMIT, and likewise ROLLBACK, with no open transaction succeeds silently here,
            // where SQL Server raises an error.
            if (_inTransaction)
                Run(_db, "COMMIT");
            _inTransaction = false;
        }
        else if ((m = Regex.Match(statement, @"^ROLLBACK(?:\s+TRAN(?:SACTION)?)?(?:\s+(\S+))?\s*$", Options)).Success)
        {
            if (m.Groups[1].Success)
                Run(_db, $"ROLLBACK TO \"{SqlText.Unquote(m.Groups[1].Value)}\"");
            else
            {
                if (_inTransaction)
                    Run(_db, "ROLLBACK");
                _inTransaction = false;
            }
        }
        else if ((m = Regex.Match(statement, @"^SAVE\s+TRAN(?:SACTION)?\s+(\S+)\s*$", Options)).Success)
            Run(_db, $"SAVEPOINT \"{SqlText.Unquote(m.Groups[1].Value)}\"");
        else
            return false;
        return true;
    }

    private void Begin()
    {
        // A nested BEGIN TRAN is ignored rather than raising @@TRANCOUNT, so one COMMIT or
        // ROLLBACK ends everything, whereas in SQL Server an inner COMMIT only decrements the
        // count.
        if (_inTransaction)
            return;
        Run(_db, "BEGIN");
        _inTransaction = true;
    }

    private void Set(string option, string value)
    {
        // Only ROWCOUNT, TEXTSIZE and IMPLICIT_TRANSACTIONS have any effect; every other SET
        // option, including the isolation level, is accepted and ignored.
        switch (option)
        {
            case "ROWCOUNT": _rowCount = int.Parse(value); break;
            case "TEXTSIZE": _textSize = int.Parse(value); break;
            case "IMPLICIT_TRANSACTIONS": _implicitTransactions = value == "ON"; break;
        }
    }

    private void Use(string database, Scope scope, TdsWriter w)
    {
        if (!_databases.Exists(database))
            throw new ServerError(911, $"Database '{database}' does not exist. Make sure that the name is entered correctly.");
        // USE drops the table variables and, by closing the connection, discards any open
        // transaction, whereas SQL Server keeps both across a change of database.
        DropTableVariables();
        _db.Dispose();
        _inTransaction = false;
        var old = _database;
        _database = database;
        _db = Open(database);
        w.EnvChange(1, database, old);
        w.Message(false, 5701, 2, 0, $"Changed database context to '{database}'.");
        Done(scope, w);
    }

    private void DropTableVariables()
    {
        foreach (var table in _tableVariables.Values)
            Run(_db, $"DROP TABLE IF EXISTS temp.{table}");
        _tableVariables.Clear();
    }

    private void RaiseError(List<string> arguments, Scope scope, TdsWriter w)
    {
        // Arguments after state are never substituted into the message and any WITH option is
        // ignored, unlike SQL Server's printf-style RAISERROR.
        var message = Values.ToText(Evaluate(arguments[0], scope) ?? "");
        var severity = arguments.Count > 1 ? Convert.ToByte(Values.ToNumber(Evaluate(arguments[1], scope)!)) : (byte)16;
        var state = arguments.Count > 2 ? Convert.ToByte(Values.ToNumber(Evaluate(arguments[2], scope)!)) : (byte)1;
        w.Message(severity > 10, 50000, state, severity, message);
        w.Done((ushort)(TdsWriter.DoneMore | (severity > 10 ? TdsWriter.DoneError : 0)), 0, 0, scope.DoneToken);
    }

    /// <summary>The value of an expression: a variable, or what SQLite computes for it.</summary>
    private object? Evaluate(string expression, Scope scope)
    {
        expression = expression.Trim();
        if (Regex.IsMatch(expression, @"^@\w+$"))
            return scope.Variables.TryGetValue(expression, out var value)
                ? value
                : throw new ServerError(137, $"Must declare the scalar variable \"{expression}\".");
        return Query("SELECT " + expression, scope).Rows[0][0];
    }

    /// <summary>Plain SQL: run by SQLite, answered with its result set or its row count.</summary>
    private void Sql(string statement, Scope scope, TdsWriter w)
    {
        var verb = Regex.Match(statement, @"^\w+").Value.ToUpperInvariant();
        if (_implicitTransactions && verb is "INSERT" or "UPDATE" or "DELETE" or "SELECT" or "CREATE" or "DROP" or "ALTER")
            Begin();
        var result = Query(statement, scope, out var affected);
        if (result.Columns.Count > 0)
        {
            Emit(result, scope, w);
            return;
        }

        var command = verb switch
        {
            "INSERT" => TdsWriter.CmdInsert,
            "UPDATE" => TdsWriter.CmdUpdate,
            "DELETE" => TdsWriter.CmdDelete,
            _ => (ushort)0
        };
        Done(scope, w, command, command == 0 ? -1 : affected);
    }

    private void Emit(ResultSet result, Scope scope, TdsWriter w)
    {
        if (scope.Capture is not null)
        {
            scope.Capture.AddRange(result.Rows);
            return;
        }

        w.TextSize = _textSize;
        w.ColMetadata(result.Columns);
        foreach (var row in result.Rows)
            w.Row(result.Columns, row);
        Done(scope, w, TdsWriter.CmdSelect, result.Rows.Count);
    }

    private ResultSet Query(string statement, Scope scope) => Query(statement, scope, out _);

    private ResultSet Query(string statement, Scope scope, out int affected, bool limitRows = true)
    {
        if (Regex.IsMatch(statement, @"\bsys\s*\.", RegexOptions.IgnoreCase))
            RefreshSystemViews();
        using var command = _db.CreateCommand();
        command.CommandText = SqlText.ToSqlite(statement, _tableVariables, _inTransaction ? 1 : 0);
        foreach (var name in SqlText.Variables(command.CommandText))
        {
            if (!scope.Variables.TryGetValue(name, out var value))
                throw new ServerError(137, $"Must declare the scalar variable \"{name}\".");
            command.Parameters.AddWithValue(name, Values.ToStorage(value) ?? DBNull.Value);
        }

        using var reader = command.ExecuteReader();
        var rows = new List<object?[]>();
        if (reader.FieldCount == 0)
        {
            affected = reader.RecordsAffected;
            return new ResultSet([], rows);
        }

        var schema = reader.GetSchemaTable();
        // SET ROWCOUNT only cuts the rows read here, whereas in SQL Server it also limits the rows
        // that INSERT, UPDATE and DELETE change.
        while ((!limitRows || _rowCount == 0 || rows.Count < _rowCount) && reader.Read())
        {
            var row = new object?[reader.FieldCount];
            for (var i = 0; i < row.Length; i++)
                row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(row);
        }

        var casts = SqlText.CastTypes(statement);
        var columns = new List<Column>();
        for (var i = 0; i < reader.FieldCount; i++)
        {
            var info = schema.Rows[i];
            var table = info["BaseTableName"] as string;
            var name = info["BaseColumnName"] as string;
            var declared = string.IsNullOrEmpty(table) || string.IsNullOrEmpty(name) ? null : DeclaredType(table, name);
            var type = declared is not null ? SqlType.Parse(declared)
                : casts.TryGetValue(i, out var cast) ? cast
                : SqlType.Of(rows.Select(r => r[i]).FirstOrDefault(v => v is not null) ?? 0L);
            columns.Add(new Column(reader.GetName(i), type)
            {
                Nullable = info["AllowDBNull"] as bool? ?? true,
                BaseTable = declared is null || table!.StartsWith("tv_") ? null : table,
                BaseColumn = declared is null ? null : name
            });
        }

        affected = rows.Count;
        return new ResultSet(columns, rows);
    }

    /// <summary>The type a table column was declared with, e.g. nvarchar(50).</summary>
    private string? DeclaredType(string table, string column)
    {
        using var command = _db.CreateCommand();
        command.CommandText =
            "SELECT type FROM (SELECT type, 1 AS o FROM pragma_table_info($t, 'main') WHERE name = $c COLLATE NOCASE " +
            "UNION ALL SELECT type, 2 FROM pragma_table_info($t, 'temp') WHERE name = $c COLLATE NOCASE " +
            "UNION ALL SELECT type, 3 FROM pragma_table_info($t, 'sys') WHERE name = $c COLLATE NOCASE) ORDER BY o LIMIT 1";
        command.Parameters.AddWithValue("$t", table);
        command.Parameters.AddWithValue("$c", column);
        return command.ExecuteScalar() as string is { Length: > 0 } type ? type : null;
    }

    private void InsertExec(string target, string exec, Scope scope, TdsWriter w)
    {
        var rows = new List<object?[]>();
        var capturing = new Scope { Variables = scope.Variables, DoneToken = scope.DoneToken, Capture = rows };
        Statement(exec, capturing, new TdsWriter());
        var table = SqlText.ToSqlite(target, _tableVariables, 0);
        foreach (var row in rows)
            Insert(table, row);

        Done(scope, w, TdsWriter.CmdInsert, rows.Count);
    }
}
