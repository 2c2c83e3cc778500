using System.Data;

namespace SqlServerDriver.Backend.Converters.Get;

/// <summary>
/// Getter of the values of the SQL types it names
/// </summary>
internal interface ISpecificValueGetter : IValueGetter
{
    /// <summary>
    /// Each listed type may belong to only one getter, or ValueGetterProvider's constructor throws.
    /// </summary>
    IEnumerable<SqlDbType> From { get; }
}
