/*
 * Describes real columns as signed and searchable, with precision from metadata, scale zero and a
 * fixed display size of 13.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class Real : SqlServerType
  {
    public Real() : base("real", SqlDbType.Real, true, true)
    {
    }

    public override int? GetPrecision(DbColumn metadata) => metadata.NumericPrecision;
    public override int? GetScale(DbColumn metadata) => 0;
    public override int? GetDisplaySize(DbColumn metadata) => 13;
  }
}
