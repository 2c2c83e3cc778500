/*
 * Describes the float type. Precision comes from metadata, scale is zero, and display size is
 * fixed at 22 regardless of metadata.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class Float : SqlServerType
  {
    public Float() : base("float", SqlDbType.Float, true, true)
    {
    }

    public override int? GetPrecision(DbColumn metadata) => metadata.NumericPrecision;
    public override int? GetScale(DbColumn metadata) => 0;
    public override int? GetDisplaySize(DbColumn metadata) => 22;
  }
}
