/*
 * Descriptor for user-defined types with a caller-supplied name. It is unsigned and not
 * searchable, reports column size as precision and display size, and has scale zero.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class UDT : SqlServerType
  {
    public UDT(string name) : base(name, SqlDbType.Udt, false, false)
    {
    }

    public override int? GetPrecision(DbColumn metadata) => metadata.ColumnSize;
    public override int? GetScale(DbColumn metadata) => 0;
    public override int? GetDisplaySize(DbColumn metadata) => metadata.ColumnSize;
  }
}
