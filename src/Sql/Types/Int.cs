/*
 * Describes the int type through the class Integer. Precision comes from metadata, scale is zero,
 * and display size adds one.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class Integer : SqlServerType
  {
    public Integer() : base("int", SqlDbType.Int, true, true)
    {
    }

    public override int? GetPrecision(DbColumn metadata) => metadata.NumericPrecision;
    public override int? GetScale(DbColumn metadata) => 0;
    /// <summary>
    /// Example: precision 10 gives display size 11. A null precision stays null.
    /// </summary>
    public override int? GetDisplaySize(DbColumn metadata) => metadata.NumericPrecision + 1;
  }
}
