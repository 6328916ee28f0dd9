// The start: where Unity would load a scene, builds the object every scene of the game holds to boot it
// (MakeGameManager), then runs frames at 60 per second. Key names read from standard input (Escape, Return, ...)
// are pressed on the next frame; "quit" or the end of input stops it.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

static class Program
{
	static int Main()
	{
		var lines = new BlockingCollection<string>();
		var reader = new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line.Trim());
			lines.CompleteAdding();
		}) { IsBackground = true };
		reader.Start();

		new GameObject("MakeGameManager").AddComponent<MakeGameManager>();

		var clock = Stopwatch.StartNew();
		KeyCode? held = null;
		for (long frame = 0; !PlayerLoop.quitRequested; frame++)
		{
			if (held.HasValue) { PlayerLoop.ReleaseKey(held.Value); held = null; }
			string line;
			if (lines.TryTake(out line))
			{
				if (line == "quit") break;
				KeyCode key;
				if (Enum.TryParse(line, true, out key)) { PlayerLoop.PressKey(key); held = key; }
				else if (line.Length > 0) Console.WriteLine("player: unknown key " + line);
			}
			else if (lines.IsCompleted) break;
			PlayerLoop.Frame();
			long wait = (frame + 1) * 1000 / 60 - clock.ElapsedMilliseconds;
			if (wait > 0) Thread.Sleep((int)wait);
		}
		// As the Unity player does on quitting: OnApplicationQuit, then every object is torn down.
		Application.Quit();
		PlayerLoop.Reset();
		return 0;
	}
}
