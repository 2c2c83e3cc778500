/*
 * Reads rows straight from an open SqlDataReader. Read advances the reader and records in State
 * whether it is on a row. GetValue picks a value getter by the column's SqlDbType from the schema
 * and lets it read through this object. Once Read has reported no more rows, the reader is not
 * called again. CachedRows inspects State when copying the remaining rows into memory.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using JdbcDriver.Backend.Contracts.Models;
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Converters.Get.Provider;
using SqlServerDriver.Backend.Exceptions.Utils;
using SqlServerDriver.Backend.Sql.SqlReader.Models;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.SqlReader.Statements.ResultSets.Inner
{
  internal class AliveResultSet : IInternalResultSet
  {
    private readonly SqlDataReader _reader;

    public AliveResultSet(SqlDataReader reader, IReadOnlyList<DbColumn> schema,
      IValueGetterProvider valueGetterProvider)
    {
      Schema = schema;
      _reader = reader;
      ValueGetterProvider = valueGetterProvider;
    }

    public ResultSetState State { get; private set; }
    public IValueGetterProvider ValueGetterProvider { get; }
    public IReadOnlyList<DbColumn> Schema { get; }

    public bool Read()
    {
      if (State == ResultSetState.NoMoreRows)
        return false;
      State = _reader.Read() ? ResultSetState.Reading : ResultSetState.NoMoreRows;
      return State == ResultSetState.Reading;
    }

    public object GetSqlValue(int index) => _reader.GetSqlValue(index);

    public object GetSqlBinary(int index) => _reader.GetSqlBinary(index);

    public object GetValue(int index)
    {
      var columnDbType = GetColumnDbType(index);
      return ValueGetterProvider.Get(columnDbType).GetValue(index, this);
    }

    /// <summary>
    /// This is an unboxing cast: a value of another type throws InvalidCastException, and a null
    /// for a non-nullable T throws NullReferenceException.
    /// </summary>
    public T GetValue<T>(int index) => (T)GetValue(index);

    private SqlDbType GetColumnDbType(int index) => Schema.ElementAt(index).GetSqlDbType();
  }
}
