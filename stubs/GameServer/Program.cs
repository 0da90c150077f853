// Stand-in for the game's server: starts it on 127.0.0.1 (port from the first argument, else GS_PORT, else 8765).
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GS_PORT") ?? "8765";
			new Server(int.Parse(port)).Start();
			Console.WriteLine("game server stand-in on http://127.0.0.1:" + port + "/ (set GS_URL to this address)");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
