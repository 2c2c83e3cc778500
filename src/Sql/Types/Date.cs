/*
 * Describes the date type with a fixed precision and display size of 10, the length of yyyy-mm-dd,
 * ignoring metadata.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class Date : SqlServerType
  {
    public Date() : base("date", SqlDbType.Date, false, true)
    {
    }

    public override int? GetPrecision(DbColumn metadata) => 10;
    public override int? GetScale(DbColumn metadata) => 0;
    public override int? GetDisplaySize(DbColumn metadata) => 10;
  }
}
