/*
 * Narrows the foreign-key query to one parent table and one foreign table by filling six
 * parameters through chained With methods. Indices 0–2 take the parent table, schema and catalog,
 * and indices 3–5 take the foreign table, schema and catalog. Each setter returns the same
 * instance; the value 2 is handed to the ForeignKeysQuery constructor.
 */
using System.Data;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries
{
  internal class CrossReferenceQuery : ForeignKeysQuery
  {
    public CrossReferenceQuery(SqlServerConnection connection) : base(connection, 2)
    {
    }

    public CrossReferenceQuery WithParentTableName(string parentTableName)
    {
      Statement.GetParameter(0).SetValue(parentTableName, (int)SqlDbType.NVarChar);
      return this;
    }

    public CrossReferenceQuery WithParentSchemaName(string parentSchemaName)
    {
      Statement.GetParameter(1).SetValue(parentSchemaName, (int)SqlDbType.NVarChar);
      return this;
    }

    public CrossReferenceQuery WithParentCatalogName(string parentCatalogName)
    {
      Statement.GetParameter(2).SetValue(parentCatalogName, (int)SqlDbType.NVarChar);
      return this;
    }

    public CrossReferenceQuery WithForeignTableName(string foreignTableName)
    {
      Statement.GetParameter(3).SetValue(foreignTableName, (int)SqlDbType.NVarChar);
      return this;
    }

    public CrossReferenceQuery WithForeignSchemaName(string foreignSchemaName)
    {
      Statement.GetParameter(4).SetValue(foreignSchemaName, (int)SqlDbType.NVarChar);
      return this;
    }

    public CrossReferenceQuery WithForeignCatalogName(string foreignCatalogName)
    {
      Statement.GetParameter(5).SetValue(foreignCatalogName, (int)SqlDbType.NVarChar);
      return this;
    }
  }
}
