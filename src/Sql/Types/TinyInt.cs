/*
 * Describes the tinyint type. Precision comes from metadata and scale is zero.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class TinyInt : SqlServerType
  {
    public TinyInt() : base("tinyint", SqlDbType.TinyInt, true, true)
    {
    }

    public override int? GetPrecision(DbColumn metadata) => metadata.NumericPrecision;
    public override int? GetScale(DbColumn metadata) => 0;
    /// <summary>
    /// Unlike the other integer types here, display size adds nothing to the precision.
    /// </summary>
    public override int? GetDisplaySize(DbColumn metadata) => metadata.NumericPrecision;
  }
}
