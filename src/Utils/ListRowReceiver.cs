/*
 * Collects rows into the list passed to the constructor, not a copy, so the caller reads results
 * there; Done has no finishing work to do.
 */
using JdbcDriver.Backend.Contracts.Interfaces;
using JdbcDriver.Backend.Contracts.Models;

namespace SqlServerDriver.Backend.Utils;

public class ListRowReceiver : IRowsReceiver
{
    private readonly IList<RdGetResultSetRow> _list;

    public ListRowReceiver(IList<RdGetResultSetRow> list)
    {
        _list = list;
    }

    public void Add(RdGetResultSetRow row) => _list.Add(row);
    public void Done() { }
}
