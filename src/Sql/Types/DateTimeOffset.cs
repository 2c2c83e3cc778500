/*
 * Describes the datetimeoffset type, whose precision and display size depend on the
 * fractional-second scale from metadata.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class DateTimeOffset : SqlServerType
  {

    public DateTimeOffset() : base("datetimeoffset", SqlDbType.DateTimeOffset, false, true)
    {
    }

    // yyyy-mm-dd hh:mm:ss[.nnnnnnn] [+|-]hh:mm
    public override int? GetPrecision(DbColumn metadata)
    {
      var scale = GetScale(metadata);
      // The base pattern is 26 characters. Scale 7 gives 26 + 7 + 1 for the decimal point, so 34.
      // Scale 0 stays 26, and a null scale yields null.
      var length = "yyyy-mm-dd hh:mm:ss +HH:MM".Length + scale;
      return scale > 0 ? length + 1 : length;
    }

    public override int? GetScale(DbColumn metadata) => metadata.NumericScale;
    public override int? GetDisplaySize(DbColumn metadata) => GetPrecision(metadata);
  }
}
