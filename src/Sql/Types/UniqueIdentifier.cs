/*
 * Describes uniqueidentifier columns as unsigned and searchable, with precision and display size
 * fixed at 36 whatever the metadata, and scale zero.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class UniqueIdentifier : SqlServerType
  {
    public UniqueIdentifier() : base("uniqueidentifier", SqlDbType.UniqueIdentifier, false, true)
    {
    }

    public override int? GetPrecision(DbColumn metadata) => 36;
    public override int? GetScale(DbColumn metadata) => 0;
    public override int? GetDisplaySize(DbColumn metadata) => 36;
  }
}
