// Stand-in of the game's online server (see README): the console entry point.
// Start: dotnet run --project stubs/GameServer -- <port>; the game then starts with --server http://127.0.0.1:<port>/
using System;

namespace GameServer
{
	/// <summary>
	/// Listens on 127.0.0.1 on the port given as the first argument until the process is stopped.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] a_Args)
		{
			int port;
			if (a_Args.Length < 1 || !int.TryParse(a_Args[0], out port) || port <= 0 || port > 65535)
			{
				Console.Error.WriteLine("usage: GameServer <port>");
				return 1;
			}

			Server server = new Server(port);
			server.Start();
			Console.WriteLine("Game server stand-in listening on " + server.BaseURL);
			server.Wait();
			return 0;
		}
	}
}
