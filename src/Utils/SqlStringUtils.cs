using System.Text;

namespace SqlServerDriver.Backend.Utils;

internal static class SqlStringUtils
{
    /// <summary>
    /// Takes a sql id and escapes wildcards in it.
    ///
    /// '\%\[\_\\example\]' becomes '[%][[][_]\example]'
    /// </summary>
    /// <param name="name">Sql id.</param>
    /// <returns>Escaped id.</returns>
    public static string? Escape(this string? name)
    {
        if (name == null)
        {
            return null;
        }

        StringBuilder sb = new StringBuilder(name.Length);
        for (int i = 0; i < name.Length; i++)
        {
            char ch = name[i];
            if (ch == '\\')
            {
                if (++i < name.Length)
                {
                    ch = name[i];
                    switch (ch)
                    {
                        case '%':
                        case '_':
                        case '[':
                            sb.Append('[');
                            sb.Append(ch);
                            sb.Append(']');
                            break;
                        case '\\':
                        case ']':
                            sb.Append(ch);
                            break;
                        default:
                            sb.Append('\\');
                            sb.Append(ch);
                            break;
                    }
                }
                else
                {
                    sb.Append(ch);
                }
            }
            else
            {
                sb.Append(ch);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Adds brackets around an id, escaping brackets as 'abc]]def'.
    /// null returns as null.
    /// 'abc' becomes '[abc]'
    /// 'ab[c]' becomes '[ab[c]]]'
    /// </summary>
    /// <param name="id">Sql id.</param>
    /// <returns>Escaped id.</returns>
    public static string? EscapeSqlId(this string? id)
    {
        if (id == null)
        {
            return null;
        }

        var sb = new StringBuilder();
        sb.Append('[');
        foreach (char ch in id)
        {
            if (ch == ']')
            {
                sb.Append("]]");
            }
            else
            {
                sb.Append(ch);
            }
        }

        sb.Append(']');
        return sb.ToString();
    }
}
