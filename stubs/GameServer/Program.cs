// Stand-in for the game's server: the command line.
//   GameServer --port N [--data DIR] [--resources DIR]
// --data is the folder of the stored state (default ./game-server-data), --resources the game's
// Game/Resources (default: found above the program, as the engine stand-in finds it).
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 0;
			string data = Path.GetFullPath("game-server-data");
			string resources = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port":
						port = int.Parse(args[i + 1]);
						break;
					case "--data":
						data = Path.GetFullPath(args[i + 1]);
						break;
					case "--resources":
						resources = Path.GetFullPath(args[i + 1]);
						break;
					default:
						Console.Error.WriteLine("unknown option " + args[i]);
						return 2;
				}
			}
			if (port <= 0 || port > 65535)
			{
				Console.Error.WriteLine("usage: GameServer --port N [--data DIR] [--resources DIR]");
				return 2;
			}
			if (resources == null)
			{
				resources = UnityEngine.Resources.Root;
			}

			using (Server server = new Server(port, data, resources))
			{
				server.Start();
				Console.WriteLine("Game server stand-in on " + server.Url + " (data " + data + ", resources " + resources + ")");
				ManualResetEvent stop = new ManualResetEvent(false);
				Console.CancelKeyPress += (sender, e) =>
				{
					e.Cancel = true;
					stop.Set();
				};
				AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
				stop.WaitOne();
			}
			return 0;
		}
	}
}
