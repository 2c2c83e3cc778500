/*
 * Describes smalldatetime columns as unsigned and searchable; precision and display size are fixed
 * at 16, while scale comes from metadata.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class SmallDateTime : SqlServerType
  {
    public SmallDateTime() : base("smalldatetime", SqlDbType.SmallDateTime, false, true)
    {
    }

    // yyyy-mm-dd hh:mm
    public override int? GetPrecision(DbColumn metadata) => 16;
    public override int? GetScale(DbColumn metadata) => metadata.NumericScale;
    public override int? GetDisplaySize(DbColumn metadata) => 16;
  }
}
