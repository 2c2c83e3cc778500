/*
 * Finds the value getter that reads values of a given SqlDbType.
 */
using System.Data;

namespace SqlServerDriver.Backend.Converters.Get.Provider;

internal interface IValueGetterProvider
{
    IValueGetter Get(SqlDbType type);
}
