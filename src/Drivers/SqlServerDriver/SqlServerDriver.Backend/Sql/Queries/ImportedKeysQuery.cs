using JdbcDriver.Backend.Contracts.Enums;
using JdbcDriver.Backend.Contracts.Models;
using SqlServerDriver.Backend.Jdbc;

namespace SqlServerDriver.Backend.Sql.Queries;

internal class ImportedKeysQuery : ForeignKeysQuery
{
    public ImportedKeysQuery(SqlServerConnection connection)
        : base(connection, 5)
    {
        Statement.GetParameter(0).SetValue((string) null, Types.VARCHAR);
        Statement.GetParameter(1).SetValue((string) null, Types.VARCHAR);
        Statement.GetParameter(2).SetValue((string) null, Types.VARCHAR);
    }

    public ImportedKeysQuery WithForeignTableName(string foreignTableName)
    {
        Statement.GetParameter(3).SetValue(foreignTableName, Types.VARCHAR);
        return this;
    }

    public ImportedKeysQuery WithForeignSchemaName(string foreignSchemaName)
    {
        Statement.GetParameter(4).SetValue(foreignSchemaName, Types.VARCHAR);
        return this;
    }

    public ImportedKeysQuery WithForeignCatalogName(string foreignCatalogName)
    {
        Statement.GetParameter(5).SetValue(foreignCatalogName, Types.VARCHAR);
        return this;
    }
}
