/*
 * Maps a column value to a converted value, with neither side nullable.
 */
namespace SqlServerDriver.Backend.Jdbc.ResultSets.Row.Columns.Filters;

internal interface IColumnValueFilter
{
    object Convert(object val);
}
