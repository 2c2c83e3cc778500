/*
 * Describes the decimal type. Precision and scale come straight from metadata, and display size
 * adds two to the precision.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class Decimal : SqlServerType
  {
    public Decimal() : base("decimal", SqlDbType.Decimal, true, true)
    {
    }

    public override int? GetPrecision(DbColumn metadata) => metadata.NumericPrecision;
    public override int? GetScale(DbColumn metadata) => metadata.NumericScale;
    /// <summary>
    /// Example: precision 18 gives display size 20. A null precision gives null.
    /// </summary>
    public override int? GetDisplaySize(DbColumn metadata) => metadata.NumericPrecision + 2;
  }
}
