/*
 * Describes the datetime type with a fixed precision and display size of 23, while scale comes
 * from metadata.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class DateTime : SqlServerType
  {
    public DateTime() : base("datetime", SqlDbType.DateTime, false, true)
    {
    }

    // yyyy-mm-dd hh:mm:ss[.nnn]
    public override int? GetPrecision(DbColumn metadata) => 23;
    public override int? GetScale(DbColumn metadata) => metadata.NumericScale;
    /// <summary>
    /// 23 matches the full pattern above including the three fractional digits, 19 + 1 + 3.
    /// </summary>
    public override int? GetDisplaySize(DbColumn metadata) => 23;
  }
}
