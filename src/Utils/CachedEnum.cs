/*
 * Collects every value of enum T as an int once, in the static constructor, so IsDefined answers
 * with a hash lookup instead of reflection.
 */
namespace SqlServerDriver.Backend.Utils;

public static class CachedEnum<T> where T: notnull, Enum
{
    private static readonly HashSet<int> Set;

    static CachedEnum()
    {
        Set = new HashSet<int>();
        foreach (int value in Enum.GetValues(typeof(T)))
        {
            Set.Add(value);
        }
    }

    public static bool IsDefined(int value)
    {
        return Set.Contains(value);
    }
}
