// Stand-in for SQL Server: starts the TDS server that keeps its data in SQLite. Not SQL Server.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SqlServerStandIn
{
	/// <summary>
	///		Console start: dotnet run --project stubs/SqlServer -- [port] [schema]
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
			string schema = args.Length > 1 ? args[1] : "sql/Schema.sql";
			TdsServer server = new TdsServer(port, schema);
			// Ctrl+C or a kill ends the process: the database file goes with it.
			using (PosixSignalRegistration.Create(PosixSignal.SIGINT, context => server.Dispose()))
			using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => server.Dispose()))
			{
				Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port);
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}
