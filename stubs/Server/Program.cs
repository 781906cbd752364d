// Stand-in for the game's servers (the game server and the backend), run on its own: `dotnet run --project stubs/Server [port]`.
using System;

namespace StandIn.Server
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : int.Parse(Environment.GetEnvironmentVariable("STAND_IN_SERVER_PORT") ?? "8642");
			StandInServer server = new StandInServer();
			server.Start(port);
			Console.WriteLine("Stand-in server on " + server.Url + " (Enter stops it)");
			Console.ReadLine();
			server.Stop();
		}
	}
}
