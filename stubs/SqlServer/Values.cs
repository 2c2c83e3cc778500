// Stand-in SQL Server (not SQL Server): conversions between the values SQLite keeps and those TDS carries.
using System.Globalization;
using System.Text;

namespace SqlServer.StandIn;

internal static class Values
{
    private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fffffff";
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>The form a value is kept in SQLite: integer, real, text or blob.</summary>
    public static object? ToStorage(object? value) => value switch
    {
        null or DBNull => null,
        bool b => b ? 1L : 0L,
        byte or short or int or long => Convert.ToInt64(value),
        float f => (double)f,
        DateTime d => d.ToString(DateTimeFormat, Invariant),
        DateTimeOffset o => o.ToString(DateTimeFormat + " zzz", Invariant),
        TimeSpan t => t.ToString(@"hh\:mm\:ss\.fffffff", Invariant),
        Guid g => g.ToString().ToUpperInvariant(),
        _ => value
    };

    public static object ToNumber(object value) => value switch
    {
        string s when long.TryParse(s, NumberStyles.Integer, Invariant, out var l) => l,
        string s => double.Parse(s, Invariant),
        bool b => b ? 1L : 0L,
        decimal d when d == Math.Truncate(d) => (long)d,
        _ => value
    };

    public static bool ToBool(object value) => value switch
    {
        string s => s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase),
        _ => Convert.ToDouble(ToNumber(value)) != 0
    };

    public static decimal ToDecimal(object value) => value switch
    {
        string s => decimal.Parse(s, NumberStyles.Float, Invariant),
        double d => (decimal)d,
        _ => Convert.ToDecimal(value, Invariant)
    };

    public static string ToText(object value) => value switch
    {
        byte[] bytes => Encoding.UTF8.GetString(bytes),
        double d => d.ToString("R", Invariant),
        bool b => b ? "1" : "0",
        _ => Convert.ToString(ToStorage(value), Invariant) ?? ""
    };

    public static byte[] ToBytes(object value) => value as byte[] ?? Encoding.UTF8.GetBytes(ToText(value));

    public static Guid ToGuid(object value) => value as Guid? ?? Guid.Parse(ToText(value));

    public static DateTime ToDateTime(object value) => value switch
    {
        DateTime d => d,
        DateTimeOffset o => o.DateTime,
        _ => DateTime.Parse(ToText(value), Invariant)
    };

    public static DateTimeOffset ToDateTimeOffset(object value) => value switch
    {
        DateTimeOffset o => o,
        DateTime d => new DateTimeOffset(d, TimeSpan.Zero),
        _ => DateTimeOffset.Parse(ToText(value), Invariant)
    };

    public static TimeSpan ToTime(object value) => value switch
    {
        TimeSpan t => t,
        DateTime d => d.TimeOfDay,
        _ => TimeSpan.Parse(ToText(value), Invariant)
    };
}
