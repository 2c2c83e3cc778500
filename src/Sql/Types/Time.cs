/*
 * Describes time columns as unsigned and searchable. Precision and display size equal the length
 * of the displayed text, which grows with the scale in metadata.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class Time : SqlServerType
  {
    public Time() : base("time", SqlDbType.Time, false, true)
    {
    }

    // hh:mm:ss[.nnnnnnn]
    public override int? GetPrecision(DbColumn metadata)
    {
      var scale = GetScale(metadata);
      // For scale 7: 8 + 7 = 15, plus one for the decimal point gives 16. Scale 0 gives 8, and a
      // null scale yields null.
      var length = "hh:mm:ss".Length + scale;
      return scale > 0 ? length + 1 : length;
    }

    public override int? GetScale(DbColumn metadata) => metadata.NumericScale;
    public override int? GetDisplaySize(DbColumn metadata) => GetPrecision(metadata);
  }
}
