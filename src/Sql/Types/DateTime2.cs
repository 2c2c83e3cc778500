/*
 * Describes the datetime2 type, whose precision and display size grow with the fractional-second
 * scale read from metadata.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class DateTime2 : SqlServerType
  {
    public DateTime2() : base("datetime2", SqlDbType.DateTime2, false, true)
    {
    }

    // yyyy-mm-dd hh:mm:ss[.nnnnnnnnn]
    public override int? GetPrecision(DbColumn metadata)
    {
      var scale = GetScale(metadata);
      // Example: scale 7 gives 19 + 7 = 26, plus one for the decimal point, so 27. Scale 0 gives
      // 19, and a null scale yields null.
      var length = "yyyy-mm-dd hh:mm:ss".Length + scale;
      return scale > 0 ? length + 1 : length;
    }

    public override int? GetScale(DbColumn metadata) => metadata.NumericScale;
    public override int? GetDisplaySize(DbColumn metadata) => GetPrecision(metadata);
  }
}
