/*
 * Indexes the injected getters by every SqlDbType in their From lists when constructed, then
 * answers each lookup from that table. A type no getter lists fails with InvalidSqlType.
 */
using System.Data;
using SqlServerDriver.Backend.Exceptions.Utils;

namespace SqlServerDriver.Backend.Converters.Get.Provider;

internal class ValueGetterProvider : IValueGetterProvider
{
    private readonly Dictionary<SqlDbType, IValueGetter> _getters = new();

    public ValueGetterProvider(IEnumerable<ISpecificValueGetter> getters)
    {
        // Dictionary.Add throws when two getters list the same type, so each type must have
        // exactly one getter.
        foreach (var getter in getters)
        foreach (var type in getter.From)
            _getters.Add(type, getter);
    }

    public IValueGetter Get(SqlDbType type)
    {
        return _getters.TryGetValue(type, out var getter)
            ? getter
            : throw ExpectedExceptionFactory.InvalidSqlType((int)type);
    }
}
