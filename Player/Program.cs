/*
 * Runs the game without a screen, driven by text commands. It sets the save folder, registers and
 * loads the title scene, then runs frames at about 30 per second. A background thread queues lines
 * from standard input. Between frames the main loop takes them off the queue, and Player answers
 * look and click by reading visible Text components and invoking button handlers. A wait stops
 * command handling until its time passes. Once input has ended, the queue is empty and no wait is
 * pending, the quit broadcast is sent and Main returns.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// What a player sees and taps: the screen's texts and buttons.
public static class Player
{
	/// <summary>
	/// Look and Click both number this same filtered list, so a number from Look stays right only
	/// while the same buttons stay enabled and interactable.
	/// </summary>
	static Button[] Buttons()
	{
		return UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.enabled && b.interactable).ToArray();
	}

	public static string Look()
	{
		var sb = new StringBuilder();
		foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.enabled))
			sb.AppendLine(t.name + ": " + t.text);
		Button[] buttons = Buttons();
		for (int i = 0; i < buttons.Length; i++)
		{
			// GetComponentsInChildren includes the button's own object, so a label Text on the
			// button itself is found; with none, the label is left off.
			Text label = buttons[i].GetComponentsInChildren<Text>().FirstOrDefault();
			// For example, the second button, named Ok with label text "OK", prints [2] Ok "OK".
			sb.AppendLine(string.Format("[{0}] {1}{2}", i + 1, buttons[i].name, label == null ? "" : " \"" + label.text + "\""));
		}
		return sb.ToString();
	}

	// A number counts from 1 in Look's order, else the first button of that name.
	public static bool Click(string which)
	{
		Button[] buttons = Buttons();
		int n;
		// Any numeric text is taken as a position and never as a name, so "3" with two buttons
		// gives null and false even if a button is named "3".
		Button b = int.TryParse(which, out n) ? (n >= 1 && n <= buttons.Length ? buttons[n - 1] : null) : buttons.FirstOrDefault(x => x.name == which);
		if (b == null)
			return false;
		b.onClick.Invoke();
		return true;
	}
}

static class Program
{
	static volatile bool inputEnded;

	static void Main(string[] args)
	{
		int d = Array.IndexOf(args, "--data");
		// With no --data, or --data as the last argument, "save" under the current directory is
		// used; the path is set before any scene loads, so PlayerPrefs read from it.
		Application.persistentDataPath = Path.GetFullPath(d >= 0 && d + 1 < args.Length ? args[d + 1] : "save");
		Scenes.Register();
		SceneManager.LoadScene("TitleScene");

		var input = new ConcurrentQueue<string>();
		// The thread is a background one, so a ReadLine still blocking does not keep the process
		// alive after Main returns; inputEnded is set only after the last line is queued.
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				input.Enqueue(line);
			inputEnded = true;
		}) { IsBackground = true }.Start();

		var clock = Stopwatch.StartNew();
		double last = 0, holdUntil = 0;
		while (true)
		{
			double now = clock.Elapsed.TotalSeconds;
			Engine.RunFrame((float)(now - last));
			last = now;
			string command;
			// holdUntil is checked before each command, so a wait leaves the rest of the queue for
			// later frames while frames keep running.
			while (clock.Elapsed.TotalSeconds >= holdUntil && input.TryDequeue(out command))
			{
				// A null separator splits on whitespace into at most two words: "click Start Game"
				// gives "click" and "Start Game".
				string[] words = command.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
					continue;
				Console.WriteLine("> " + command.Trim());
				string arg = words.Length > 1 ? words[1].Trim() : "";
				switch (words[0])
				{
					case "look": Console.Write(Player.Look()); break;
					case "click": if (!Player.Click(arg)) Console.WriteLine("No button " + arg); break;
					case "pause": Engine.Broadcast("OnApplicationPause", true); break;
					case "resume": Engine.Broadcast("OnApplicationPause", false); break;
					case "wait":
						double seconds;
						if (!double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
							goto default;
						holdUntil = clock.Elapsed.TotalSeconds + seconds;
						break;
					case "quit": Quit(); return;
					default: Console.WriteLine("Commands: look, click N|Name, pause, resume, wait SECONDS, quit"); break;
				}
			}
			// A trailing "wait 2" still gets two seconds of frames before quitting.
			if (inputEnded && input.IsEmpty && clock.Elapsed.TotalSeconds >= holdUntil)
			{
				Quit();
				return;
			}
			// Sleeps the rest of a 1/30 s frame counted from now: a 10 ms frame sleeps about 23
			// ms, and an overrun sleeps 0.
			Thread.Sleep(Math.Max(0, (int)((now + 1.0 / 30 - clock.Elapsed.TotalSeconds) * 1000)));
		}
	}

	static void Quit()
	{
		Engine.Broadcast("OnApplicationQuit");
	}
}
