// Stand-in SQL Server (not SQL Server): server cursors (sp_cursoropen, sp_cursorfetch, ...).
namespace SqlServer.StandIn;

internal sealed partial class Engine
{
    private bool CursorProcedure(string procedure, List<RpcParameter> arguments, Scope scope, TdsWriter w) => false;
}
