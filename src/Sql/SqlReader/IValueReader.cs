/*
 * An internal interface with three ways to read a value by column index: GetSqlValue, an untyped
 * GetValue and a generic GetValue<T>.
 */
namespace SqlServerDriver.Backend.Sql.SqlReader;

internal interface IValueReader
{
    object GetSqlValue(int index);

    object GetValue(int index);

    T GetValue<T>(int index);
}
