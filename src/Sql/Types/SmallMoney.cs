/*
 * Describes smallmoney columns as signed and searchable, with precision from metadata and a fixed
 * scale of 4.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class SmallMoney : SqlServerType
  {
    public SmallMoney() : base("smallmoney", SqlDbType.SmallMoney, true, true)
    {
    }

    public override int? GetPrecision(DbColumn metadata) => metadata.NumericPrecision;
    public override int? GetScale(DbColumn metadata) => 4;
    /// <summary>
    /// Display size is the precision plus 2, so a precision of 10 gives 12; a null precision gives
    /// null.
    /// </summary>
    public override int? GetDisplaySize(DbColumn metadata) => metadata.NumericPrecision + 2;
  }
}
