// Stand-in SQL Server (not SQL Server): listens on 127.0.0.1 at the port given, keeps its data in SQLite.
using SqlServer.StandIn;

var port = args.Length > 0 ? int.Parse(args[0]) : 1433;
using var server = new TdsServer();
server.Start(port);
Console.WriteLine($"stand-in SQL Server listening on 127.0.0.1:{server.Port} (Ctrl+C stops it)");
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
stop.Wait();
