// Stand-in SQL Server (not SQL Server): splitting T-SQL batches and rewriting statements for SQLite.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer.StandIn;

internal static class SqlText
{
    private static readonly Regex CastType = new(
        @"\bAS\s+(\[?(?:sysname|n?varchar|n?char|n?text|xml|int|bigint|smallint|tinyint|bit|decimal|numeric|money|float|real|date|time|datetime2?|datetimeoffset|uniqueidentifier|varbinary|binary)\]?\s*(?:\(\s*(?:max|-?\d+)\s*(?:,\s*\d+\s*)?\))?)\s*\)",
        RegexOptions.IgnoreCase);

    /// <summary>Length of the quoted or commented part that starts at <paramref name="i"/>, 0 if none does.</summary>
    private static int Skip(string sql, int i)
    {
        var c = sql[i];
        if (c is '\'' or '"' or '[')
        {
            var close = c == '[' ? ']' : c;
            var j = i + 1;
            while (j < sql.Length)
            {
                if (sql[j] == close)
                {
                    if (j + 1 < sql.Length && sql[j + 1] == close)
                    {
                        j += 2;
                        continue;
                    }

                    return j + 1 - i;
                }

                j++;
            }

            return sql.Length - i;
        }

        if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
        {
            var end = sql.IndexOf('\n', i);
            return (end < 0 ? sql.Length : end) - i;
        }

        if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
        {
            var end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
            return (end < 0 ? sql.Length : end + 2) - i;
        }

        return 0;
    }

    /// <summary>Splits a batch at the semicolons outside quotes, comments and parentheses.</summary>
    public static List<string> Split(string sql) => SplitAt(sql, ';');

    /// <summary>Splits at the commas outside quotes and parentheses.</summary>
    public static List<string> SplitList(string text) => SplitAt(text, ',');

    private static List<string> SplitAt(string text, char separator)
    {
        var parts = new List<string>();
        var depth = 0;
        var start = 0;
        for (var i = 0; i < text.Length; i++)
        {
            var skip = Skip(text, i);
            if (skip > 0)
            {
                i += skip - 1;
                continue;
            }

            if (text[i] == '(') depth++;
            else if (text[i] == ')') depth--;
            else if (text[i] == separator && depth == 0)
            {
                parts.Add(text[start..i]);
                start = i + 1;
            }
        }

        parts.Add(text[start..]);
        return parts.Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
    }

    /// <summary>The names of the @variables a statement uses.</summary>
    public static HashSet<string> Variables(string sql)
    {
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < sql.Length; i++)
        {
            var skip = Skip(sql, i);
            if (skip > 0)
            {
                i += skip - 1;
                continue;
            }

            if (sql[i] == '@' && i + 1 < sql.Length && (char.IsLetter(sql[i + 1]) || sql[i + 1] == '_'))
            {
                var j = i + 1;
                while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_'))
                    j++;
                names.Add(sql[i..j]);
                i = j - 1;
            }
        }

        return names;
    }

    /// <summary>
    /// Rewrites T-SQL for SQLite: N'' literals, dbo. and database prefixes, (max), COLLATE, system_user,
    /// table variables, @@TRANCOUNT and the types of CASTs.
    /// </summary>
    public static string ToSqlite(string sql, IReadOnlyDictionary<string, string> tableVariables, int tranCount)
    {
        var result = new StringBuilder();
        for (var i = 0; i < sql.Length; i++)
        {
            var c = sql[i];
            var skip = Skip(sql, i);
            if (skip > 0)
            {
                if (c is '-' or '/')
                {
                    i += skip - 1;
                    result.Append(' ');
                    continue;
                }

                var part = sql.Substring(i, skip);
                i += skip - 1;
                if (c == '[' && i + 1 < sql.Length && sql[i + 1] == '.' && IsSchemaPrefix(part, sql, i + 2))
                {
                    i++;
                    continue;
                }

                result.Append(part);
                continue;
            }

            if ((c is 'N' or 'n') && i + 1 < sql.Length && sql[i + 1] == '\'' && (i == 0 || !IsWordChar(sql[i - 1])))
                continue;

            if (c == '@' && i + 1 < sql.Length && sql[i + 1] == '@')
            {
                var end = WordEnd(sql, i + 2);
                var name = sql[(i + 2)..end];
                // Every @@ function but @@TRANCOUNT becomes NULL, unlike SQL Server, where
                // @@ROWCOUNT, @@IDENTITY, @@VERSION and others have values.
                result.Append(name.Equals("TRANCOUNT", StringComparison.OrdinalIgnoreCase) ? tranCount.ToString() : "NULL");
                i = end - 1;
                continue;
            }

            if (c == '@')
            {
                var end = WordEnd(sql, i + 1);
                var name = sql[i..end];
                result.Append(tableVariables.TryGetValue(name, out var table) ? table : name);
                i = end - 1;
                continue;
            }

            if (IsWordChar(c) && (i == 0 || !IsWordChar(sql[i - 1])))
            {
                var end = WordEnd(sql, i);
                var word = sql[i..end];
                if (end < sql.Length && sql[end] == '.' && IsSchemaPrefix(word, sql, end + 1))
                {
                    i = end;
                    continue;
                }

                // The COLLATE keyword and the collation name after it are dropped, so comparisons
                // use SQLite's collation instead of the one SQL Server would apply.
                if (word.Equals("COLLATE", StringComparison.OrdinalIgnoreCase))
                {
                    var next = Regex.Match(sql[end..], @"^\s+\w+");
                    i = end + next.Length - 1;
                    continue;
                }

                if (word.Equals("system_user", StringComparison.OrdinalIgnoreCase))
                    word = "system_user()";
                else if (word.Equals("max", StringComparison.OrdinalIgnoreCase) && result.ToString().TrimEnd().EndsWith('(') &&
                         sql[end..].TrimStart().StartsWith(')'))
                    word = "-1";
                result.Append(word);
                i = end - 1;
                continue;
            }

            result.Append(c);
        }

        // CAST types are replaced by a SQLite affinity, so lengths are lost: CAST('abcd' AS
        // nvarchar(3)) keeps all four characters here, while SQL Server gives 'abc'.
        return CastType.Replace(result.ToString(), m => "AS " + Affinity(SqlType.Parse(m.Groups[1].Value)) + ")");
    }

    /// <summary>The declared types of the top-level CASTs in a SELECT list, by column position.</summary>
    public static Dictionary<int, SqlType> CastTypes(string sql)
    {
        var result = new Dictionary<int, SqlType>();
        var match = Regex.Match(sql, @"^\s*SELECT\s+(?:DISTINCT\s+)?(.*?)(?:\bFROM\b|\bUNION\b|\bWHERE\b|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (!match.Success)
            return result;
        var items = SplitList(match.Groups[1].Value);
        for (var i = 0; i < items.Count; i++)
        {
            var cast = Regex.Match(items[i], @"^CAST\s*\((.*)\bAS\s+([^()]+(?:\([^)]*\))?)\s*\)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (cast.Success)
                result[i] = SqlType.Parse(cast.Groups[2].Value);
        }

        return result;
    }

    private static string Affinity(SqlType type) => type switch
    {
        { IsInteger: true } or { Name: "bit" } => "INTEGER",
        { Name: "float" or "real" } => "REAL",
        { Name: "decimal" or "numeric" or "money" or "smallmoney" } => "NUMERIC",
        { IsBinary: true } => "BLOB",
        _ => "TEXT"
    };

    /// <summary>dbo (or a database name followed by a schema) before a dot: dropped, since every table is in dbo.</summary>
    private static bool IsSchemaPrefix(string part, string sql, int next)
    {
        var name = part.Trim('[', ']');
        if (name.Equals("dbo", StringComparison.OrdinalIgnoreCase))
            return true;
        var rest = sql[next..];
        return Regex.IsMatch(rest, @"^\s*(\[?dbo\]?|\[?sys\]?)?\s*\.", RegexOptions.IgnoreCase) &&
               !name.Equals("sys", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';

    private static int WordEnd(string sql, int start)
    {
        var end = start;
        while (end < sql.Length && IsWordChar(sql[end]))
            end++;
        return end;
    }

    public static string Unquote(string name)
    {
        name = name.Trim();
        if (name.StartsWith('[') && name.EndsWith(']'))
            return name[1..^1].Replace("]]", "]");
        if (name.Length >= 2 && name[0] is '\'' or '"' && name[^1] == name[0])
            return name[1..^1].Replace(new string(name[0], 2), name[0].ToString());
        return name;
    }

    /// <summary>The last part of a possibly qualified name: [db].[dbo].[t] is t.</summary>
    public static string LastPart(string name)
    {
        var parts = new List<string>();
        var start = 0;
        for (var i = 0; i < name.Length; i++)
        {
            var skip = Skip(name, i);
            if (skip > 0)
            {
                i += skip - 1;
                continue;
            }

            if (name[i] == '.')
            {
                parts.Add(name[start..i]);
                start = i + 1;
            }
        }

        parts.Add(name[start..]);
        return Unquote(parts[^1]);
    }
}
