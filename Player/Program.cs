// The program's entry: reads the settings, starts the game and runs the frame loop until the game
// quits (or Ctrl-C closes it). Standard input is read on a thread of its own; each line is handed
// to the loop, which gives it to the game between two frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace GamePlayer
{
	public static class Program
	{
		const string Usage = "usage: Player --server URL   (the game server's address, e.g. http://127.0.0.1:8080/)";

		public static int Main(string[] args)
		{
			string server = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--server" && i + 1 < args.Length)
				{
					server = args[++i];
				}
				else
				{
					Console.Error.WriteLine(Usage);
					return 2;
				}
			}
			if (string.IsNullOrEmpty(server))
			{
				Console.Error.WriteLine(Usage);
				return 2;
			}

			var lines = new ConcurrentQueue<string>();
			var reader = new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null)
					lines.Enqueue(line);
			});
			reader.IsBackground = true;
			reader.Start();

			// Ctrl-C closes the player as a window's close does: the game gets OnApplicationQuit.
			bool close = false;
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				close = true;
			};

			GameStart.Boot(server);
			var watch = new Stopwatch();
			while (!EngineLoop.QuitRequested)
			{
				if (close)
				{
					Application.Quit();
					break;
				}
				watch.Restart();
				bool typed = false;
				while (lines.TryDequeue(out string line))
					typed |= GameStart.Perform(line);
				GameStart.Frame(typed);
				int sleep = (int)(EngineLoop.FrameTime * 1000 - watch.ElapsedMilliseconds);
				if (sleep > 0)
					Thread.Sleep(sleep);
			}
			// as the player quits, every object is destroyed (their OnDestroy runs: the chat logs out)
			EngineLoop.Reset();
			return 0;
		}
	}
}
