/*
 * Describes the bigint type. Precision comes from metadata, scale is fixed at zero, and display
 * size is one wider than the precision.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class BigInt : SqlServerType
  {
    public BigInt() : base("bigint", SqlDbType.BigInt, true, true)
    {
    }

    public override int? GetPrecision(DbColumn metadata) => metadata.NumericPrecision;
    public override int? GetScale(DbColumn metadata) => 0;
    /// <summary>
    /// Example: precision 19 gives display size 20. A null precision stays null.
    /// </summary>
    public override int? GetDisplaySize(DbColumn metadata) => metadata.NumericPrecision + 1;
  }
}
