/*
 * Wraps a result set that starts on the live reader and can switch to an in-memory copy. Drain
 * replaces the live inner set with a DrainedResultSet once, after which reads and value calls come
 * from cached rows. Create copies the column schema into an array, and every read or value call
 * delegates to whichever inner set is current.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Sql.SqlReader.Statements.ResultSets.Inner;

namespace SqlServerDriver.Backend.Sql.SqlReader.Statements.ResultSets
{
  internal class ResultSet : IResultSet
  {
    private IInternalResultSet _resultSet;

    private ResultSet(SqlDataReader reader, IReadOnlyList<DbColumn> schema, IValueGetterProvider valueGetterProvider)
    {
      var aliveResultSet = new AliveResultSet(reader, schema, valueGetterProvider);
      _resultSet = aliveResultSet;
      Schema = aliveResultSet.Schema;
    }

    public IReadOnlyList<DbColumn> Schema { get; }

    public static ResultSet Create(SqlDataReader reader, IValueGetterProvider valueGetterProvider)
    {
      var schema = reader.GetColumnSchema().ToArray();
      return new ResultSet(reader, schema, valueGetterProvider);
    }

    public void Drain()
    {
      // A second call finds a drained set and does nothing.
      if (_resultSet is DrainedResultSet or not AliveResultSet)
        return;
      _resultSet = new DrainedResultSet((AliveResultSet)_resultSet);
    }

    public bool Read() => _resultSet.Read();

    /// <summary>
    /// Any exception from Read is discarded and reported as false.
    /// </summary>
    public bool ReadAndSwallow()
    {
      try
      {
        return _resultSet.Read();
      }
      catch
      {
      }

      return false;
    }

    public object GetSqlValue(int index) => _resultSet.GetSqlValue(index);

    public object GetSqlBinary(int index) => _resultSet.GetSqlBinary(index);

    public object GetValue(int index) => _resultSet.GetValue(index);

    public T GetValue<T>(int index) => _resultSet.GetValue<T>(index);
  }
}
