// Stand-in SQL Server (not SQL Server): catalog procedures (sp_tables, sp_columns_100, ...) and catalog views.
namespace SqlServer.StandIn;

internal sealed partial class Engine
{
    private bool CatalogProcedure(string procedure, List<RpcParameter> arguments, Scope scope, TdsWriter w) => false;

    private void RefreshCatalogViews()
    {
    }
}
