/*
 * Serves rows from a CachedRows copy instead of the reader, keeping the live set's schema and
 * value getters. GetValue passes this object to the getter, so any reads the getter makes through
 * it come from the current cached row. Read moves to the next cached row and rethrows the stored
 * exception when it lands on a faulted one; that row is last, so later calls return false.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Exceptions.Utils;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.SqlReader.Statements.ResultSets.Inner
{
  internal class DrainedResultSet : IInternalResultSet
  {
    private readonly IValueGetterProvider _valueGetterProvider;
    private readonly CachedRows _rows;

    public DrainedResultSet(AliveResultSet resultSet)
    {
      _valueGetterProvider = resultSet.ValueGetterProvider;
      Schema = resultSet.Schema;
      _rows = new CachedRows(resultSet);
    }

    public IReadOnlyList<DbColumn> Schema { get; }

    public object GetValue(int index)
    {
      var columnDbType = GetColumnDbType(index);
      return _valueGetterProvider.Get(columnDbType).GetValue(index, this);
    }

    public T GetValue<T>(int index) => (T)GetValue(index);

    /// <summary>
    /// Returns the cached value, which the value getter already converted when the row was cached;
    /// GetSqlBinary returns the same object.
    /// </summary>
    public object GetSqlValue(int index) => _rows.GetCurrentRow().Columns.ElementAt(index);

    public object GetSqlBinary(int index) => _rows.GetCurrentRow().Columns.ElementAt(index);

    public bool Read()
    {
      if (!_rows.Next())
        return false;
      var row = _rows.GetCurrentRow();
      if (row.IsFaulted)
        throw row.Error;
      return true;
    }

    private SqlDbType GetColumnDbType(int index) => Schema.ElementAt(index).GetSqlDbType();
  }
}
