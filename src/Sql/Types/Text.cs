/*
 * Describes the text type with both base flags false, using the column size for precision and
 * display size, and zero scale.
 */
using System.Data;
using System.Data.Common;

namespace SqlServerDriver.Backend.Sql.Types
{
  class Text : SqlServerType
  {
    public Text() : base("text", SqlDbType.Text, false, false)
    {
    }

    public override int? GetPrecision(DbColumn metadata) => metadata.ColumnSize;
    public override int? GetScale(DbColumn metadata) => 0;
    public override int? GetDisplaySize(DbColumn metadata) => metadata.ColumnSize;
  }
}
