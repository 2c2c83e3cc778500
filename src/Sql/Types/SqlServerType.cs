/*
 * Base for the type descriptors. The name, SqlDbType, signedness and searchability are fixed at
 * construction. Each subclass derives precision, scale and display size from a column's DbColumn
 * metadata.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  abstract class SqlServerType
  {
    public string Name { get; }
    public SqlDbType DbType { get; }
    public bool IsSigned { get; }
    public bool IsSearchable { get; }

    protected SqlServerType(
      string name,
      SqlDbType dbType,
      bool isSigned,
      bool isSearchable)
    {
      Name = name;
      DbType = dbType;
      IsSigned = isSigned;
      IsSearchable = isSearchable;
    }

    public abstract int? GetPrecision(DbColumn metadata);
    public abstract int? GetScale(DbColumn metadata);
    public abstract int? GetDisplaySize(DbColumn metadata);

    /// <summary>
    /// Lets a descriptor be passed wherever a SqlDbType is expected, by returning its DbType.
    /// </summary>
    public static implicit operator SqlDbType(SqlServerType type) => type.DbType;
  }
}
