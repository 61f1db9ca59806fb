// Runs the server stand-in until it is stopped.
//
// Settings (environment variables):
//   ALLEREN_SERVER_PORT        the port on 127.0.0.1; default 8642 (what the game's URL map points at)
//   ALLEREN_SERVER_MODE        normal | maintenance | forced_update; default normal
//   ALLEREN_SERVER_FORCE_HEART 1: timenow tells the game to take the server's heart counts (heart and extra heart)
//   ALLEREN_SERVER_FB_SIGNED_OUT 1: timenow reports a linked Facebook account as signed out
using System;
using System.Threading;

namespace StandIn
{
	public static class Program
	{
		public static int Main()
		{
			string port = Environment.GetEnvironmentVariable("ALLEREN_SERVER_PORT");
			using (var server = new StandInServer(string.IsNullOrEmpty(port) ? 8642 : int.Parse(port)))
			{
				server.Options.Mode = Environment.GetEnvironmentVariable("ALLEREN_SERVER_MODE") ?? "normal";
				server.Options.ForceHeart = Environment.GetEnvironmentVariable("ALLEREN_SERVER_FORCE_HEART") == "1";
				server.Options.FacebookSignedOut = Environment.GetEnvironmentVariable("ALLEREN_SERVER_FB_SIGNED_OUT") == "1";
				server.Start();
				Console.WriteLine("server stand-in on http://127.0.0.1:" + server.Port + "/ (" + server.Options.Mode + ")");
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
