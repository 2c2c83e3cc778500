// Stand-in SQL Server (not SQL Server): server cursors (sp_cursoropen, sp_cursorprepare, sp_cursorexecute,
// sp_cursorfetch, sp_cursor, sp_cursorclose, sp_cursorunprepare).
using System.Text.RegularExpressions;

namespace SqlServer.StandIn;

/// <summary>
/// A cursor: its rows at open (a static one answers this snapshot; a keyset one keeps the rowids and reads the rows
/// again at each fetch) and the current fetch buffer, from row <see cref="Start"/> (1-based) for <see cref="Size"/> rows.
/// A read-only one (concurrency option READ_ONLY) refuses changes through it.
/// </summary>
internal sealed class Cursor(List<Column> columns, List<(long? rowId, object?[] values)> rows, string? table, bool keyset, bool readOnly)
{
    public List<Column> Columns { get; } = columns;
    public List<(long? rowId, object?[] values)> Rows { get; } = rows;
    public string? Table { get; } = table;
    public bool Keyset { get; } = keyset;
    public bool ReadOnly { get; } = readOnly;
    public int Start { get; set; }
    public int Size { get; set; }
}

internal sealed partial class Engine
{
    private const int KeySetDriven = 1, Static = 8, FastForwardOnly = 16, ReadOnlyConcurrency = 1;
    private const int FetchFirst = 1, FetchNext = 2, FetchPrevious = 4, FetchLast = 8, FetchAbsolute = 16, FetchRelative = 32,
        FetchRefresh = 128, FetchPreviousNoAdjust = 512;

    private readonly Dictionary<int, Cursor> _cursors = new();

    private bool CursorProcedure(string procedure, List<RpcParameter> arguments, Scope scope, TdsWriter w)
    {
        int Int(int i) => i < arguments.Count && arguments[i].Value is { } value ? Convert.ToInt32(value) : 0;
        switch (procedure)
        {
            case "sp_cursoropen":
                OpenCursor(Values.ToText(arguments[1].Value!), arguments[2], arguments[3], arguments[0], arguments[4], scope, w);
                return true;
            case "sp_cursorprepare":
                var handle = _databases.NextHandle();
                _prepared[handle] = (Values.ToText(arguments[2].Value!), Values.ToText(arguments[1].Value ?? ""));
                arguments[0].Value = handle;
                if (!IsCursorStatement(_prepared[handle].sql))
                    w.Message(false, 16954, 1, 10, "Executing SQL directly; no cursor.");
                Done(scope, w);
                return true;
            case "sp_cursorexecute":
                if (!_prepared.TryGetValue(Int(0), out var prepared))
                    throw new ServerError(8179, $"Could not find prepared statement with handle {Int(0)}.");
                var parameters = arguments.Skip(5).ToList();
                var declared = prepared.parameters.Trim().Length == 0 ? [] : ParseParameters(prepared.parameters);
                for (var i = 0; i < parameters.Count; i++)
                    scope.Variables[parameters[i].Name.Length > 0 ? parameters[i].Name : declared[i].Name] = parameters[i].Value;
                OpenCursor(prepared.sql, arguments[2], arguments[3], arguments[1], arguments[4], scope, w);
                return true;
            case "sp_cursorunprepare":
                _prepared.Remove(Int(0));
                Done(scope, w);
                return true;
            case "sp_cursorclose":
                _cursors.Remove(Int(0));
                Done(scope, w);
                return true;
            case "sp_cursorfetch":
                Fetch(CursorOf(Int(0)), Int(1), Int(2), Int(3), scope, w);
                return true;
            case "sp_cursor":
                Change(CursorOf(Int(0)), Int(1), Int(2), arguments.Skip(4).ToList());
                Done(scope, w);
                return true;
            default:
                return false;
        }
    }

    private Cursor CursorOf(int handle) =>
        _cursors.TryGetValue(handle, out var cursor) ? cursor : throw new ServerError(16916, "A cursor with the name '' does not exist.");

    private static bool IsCursorStatement(string sql) =>
        SqlText.Split(sql) is [var single] && Regex.IsMatch(single, @"^SELECT\b", RegexOptions.IgnoreCase);

    /// <summary>
    /// Opens a cursor on one SELECT; anything else runs directly (message 16954, cursor handle 0). The options are
    /// answered as the cursor has them: one over no single table is read-only, and static where keyset was asked.
    /// </summary>
    private void OpenCursor(string sql, RpcParameter scroll, RpcParameter concurrency, RpcParameter cursorHandle, RpcParameter rowCount, Scope scope, TdsWriter w)
    {
        var scrollOptions = Convert.ToInt32(scroll.Value);
        var concurrencyOptions = Convert.ToInt32(concurrency.Value);
        if (!IsCursorStatement(sql))
        {
            w.Message(false, 16954, 1, 10, "Executing SQL directly; no cursor.");
            Run(sql, scope, w);
            cursorHandle.Value = 0;
            rowCount.Value = -1;
            return;
        }

        var statement = SqlText.Split(sql)[0];
        var result = Query(statement, scope);
        var tables = result.Columns.Select(c => c.BaseTable).Distinct().ToList();
        var table = tables is [{ } only] ? only : null;
        // Only keyset cursors read their rows again at each fetch. A dynamic cursor in this stub
        // answers the snapshot taken at open, while SQL Server's dynamic cursors show later
        // inserts, updates and deletes.
        var keyset = (scrollOptions & KeySetDriven) != 0 && table is not null;
        var rowIds = table is not null
            ? Query(Regex.Replace(statement, @"^SELECT\s+", "SELECT rowid AS __rowid, ", RegexOptions.IgnoreCase), scope).Rows
                .Select(r => (long?)Convert.ToInt64(r[0])).ToList()
            : null;
        var rows = result.Rows.Select((values, i) => (rowIds?[i], values)).ToList();

        var handle = _databases.NextHandle();
        _cursors[handle] = new Cursor(result.Columns, rows, table, keyset, (concurrencyOptions & ReadOnlyConcurrency) != 0);
        var columns = WithRowStatus(result.Columns);
        w.ColMetadata(columns);
        if (table is not null)
            w.BaseTables(columns);
        Done(scope, w, TdsWriter.CmdSelect, 0);
        cursorHandle.Value = handle;
        rowCount.Value = (scrollOptions & (KeySetDriven | Static)) != 0 ? rows.Count : -1;
        scroll.Value = (scrollOptions & KeySetDriven) != 0 && !keyset ? scrollOptions & ~KeySetDriven | Static : scrollOptions;
        concurrency.Value = table is null ? ReadOnlyConcurrency : concurrencyOptions;
    }

    private static List<Column> WithRowStatus(List<Column> columns) =>
        [..columns, new Column("ROWSTAT", SqlType.Int) { Nullable = false }];

    private void Fetch(Cursor cursor, int fetchType, int rowNumber, int count, Scope scope, TdsWriter w)
    {
        var total = cursor.Rows.Count;
        // Fetch types other than these throw 16902 in this stub, while SQL Server's sp_cursorfetch
        // also accepts an INFO fetch type that reports cursor information instead of rows.
        var start = (fetchType & ~0x400) switch
        {
            FetchFirst => 1,
            FetchNext => cursor.Start == 0 ? 1 : cursor.Start + cursor.Size,
            FetchPrevious or FetchPreviousNoAdjust => cursor.Start - count,
            FetchLast => total - count + 1,
            FetchAbsolute => rowNumber >= 0 ? rowNumber : total + rowNumber + 1,
            FetchRelative => (cursor.Start == 0 ? 0 : cursor.Start) + rowNumber,
            FetchRefresh => cursor.Start,
            _ => throw new ServerError(16902, "sp_cursorfetch: The value of the parameter 'fetchtype' is invalid.")
        };
        if (fetchType == FetchRefresh)
            count = cursor.Size;
        var end = start + count - 1;
        if (fetchType is FetchPrevious or FetchPreviousNoAdjust && start < 1)
            start = 1;
        cursor.Start = Math.Clamp(start, 0, total + 1);
        cursor.Size = Math.Max(0, end - cursor.Start + 1);

        var columns = WithRowStatus(cursor.Columns);
        w.TextSize = _textSize;
        w.ColMetadata(columns);
        var sent = 0;
        for (var i = Math.Max(cursor.Start, 1); i <= Math.Min(end, total); i++, sent++)
        {
            var (values, status) = Current(cursor, cursor.Rows[i - 1]);
            w.Row(columns, [..values, status]);
        }

        Done(scope, w, TdsWriter.CmdSelect, sent);
    }

    /// <summary>A row as a fetch answers it: a keyset cursor reads it again; a row gone since is marked deleted (2).</summary>
    private (object?[] values, int status) Current(Cursor cursor, (long? rowId, object?[] values) row)
    {
        if (!cursor.Keyset)
            return (row.values, 1);
        var names = string.Join(", ", cursor.Columns.Select(c => c.BaseColumn is null ? "NULL" : $"[{c.BaseColumn}]"));
        var found = Query($"SELECT {names} FROM [{cursor.Table}] WHERE rowid = {row.rowId}", new Scope(), out _, false).Rows;
        return found.Count == 0 ? (new object?[cursor.Columns.Count], 2) : (found[0], 1);
    }

    /// <summary>sp_cursor: update (1), delete (2) or insert (4) through the row at a position of the last fetch.</summary>
    private void Change(Cursor cursor, int operation, int rowNumber, List<RpcParameter> values)
    {
        var table = (cursor.ReadOnly ? null : cursor.Table) ?? throw new ServerError(16929, "The cursor is READ ONLY.");
        var scope = new Scope();
        foreach (var value in values.Where(v => v.Name.Length > 0))
            scope.Variables[value.Name] = value.Value;
        var assignments = values.Where(v => v.Name.Length > 0).Select(v => (column: v.Name[1..], parameter: v.Name)).ToList();
        // In this stub the row number always picks one buffered row: after a fetch that starts at
        // row 5, rowNumber 1 gives list index 4, which is row 5. SQL Server's sp_cursor instead
        // takes row number 0 as every row of the fetch buffer.
        var rowId = operation == 4 ? null : cursor.Rows[cursor.Start + rowNumber - 2].rowId;
        var where = $"WHERE rowid = {rowId}";
        // Only update, delete and insert run in this stub. SQL Server's sp_cursor also takes
        // refresh, lock and set-position operations, which throw 16902 here.
        var sql = operation switch
        {
            4 when values.Count == 1 && values[0].Name.Length == 0 => Values.ToText(values[0].Value!),
            4 => $"INSERT INTO [{table}] ({string.Join(", ", assignments.Select(a => $"[{a.column}]"))}) VALUES ({string.Join(", ", assignments.Select(a => a.parameter))})",
            1 => $"UPDATE [{table}] SET {string.Join(", ", assignments.Select(a => $"[{a.column}] = {a.parameter}"))} {where}",
            2 => $"DELETE FROM [{table}] {where}",
            _ => throw new ServerError(16902, "sp_cursor: The value of the parameter 'optype' is invalid.")
        };
        if (_implicitTransactions)
            Begin();
        Query(sql, scope);
    }
}
