/*
 * Describes the smallint type. Precision comes from metadata, scale is zero, and display size is
 * one more than precision.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class SmallInt : SqlServerType
  {
    public SmallInt() : base("smallint", SqlDbType.SmallInt, true, true)
    {
    }

    public override int? GetPrecision(DbColumn metadata) => metadata.NumericPrecision;
    public override int? GetScale(DbColumn metadata) => 0;
    /// <summary>
    /// Example: precision 5 gives display size 6. A null precision gives null.
    /// </summary>
    public override int? GetDisplaySize(DbColumn metadata) => metadata.NumericPrecision + 1;
  }
}
