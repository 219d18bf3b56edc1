using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using Localization;
using UnityEngine;

namespace LogTracker
{
	/// <summary>
	/// What the terminals say about the achievement logs still needed: a list under the game's LOGS command,
	/// and a line on each terminal's start screen, under the game's welcome.
	/// </summary>
	internal static class Command
	{
		/// <summary>
		/// Game text ids. Place matches their texts in the current language, so the line is placed
		/// in any language.
		/// </summary>
		private const uint OneLog = 4036311054u;
		private const uint SomeLogs = 220098854u;
		private const uint WelcomeIn = 2749222011u;
		private const uint Welcome = 2198173463u;

		/// <summary>The lines this mod wrote: one found again is replaced, not added to.</summary>
		private static readonly HashSet<string> Written = new HashSet<string>();

		/// <summary>The start screen line on every terminal of the level.</summary>
		public static void StartScreens()
		{
			if (!Settings.StartScreens.On || !Logs.Known) return;
			int written = 0, terminals = 0;
			foreach (Level.Terminal t in Level.Terminals)
			{
				// Terminals with no interpreter are neither written to nor counted.
				if (t.T == null || t.T.m_command == null) continue;
				terminals++;
				// Not queued, so a screen already drawn may be written onto as well.
				if (StartLine(t.T.m_command, false)) written++;
			}
			Plugin.L.LogInfo($"start screens: the needed logs on {written} of {terminals} terminals");
		}

		/// <summary>
		/// The achievement logs of this level, and those still needed: by you, or, when the lobby shares, by anyone in it.
		/// </summary>
		private static Needs Find(LevelGeneration.LG_ComputerTerminal here)
		{
			var n = new Needs { Others = Settings.OthersNeed.On && Lobby.Sharing };
			foreach (Level.Terminal t in Level.Terminals)
				foreach ((uint id, string file) in t.Files)
				{
					// Files that don't count are left out of every set and every row.
					if (!Logs.Counts(id)) continue;
					n.InLevel.Add(id);
					List<string> who = n.Others ? Logs.Needing(id) : (Logs.Needed(id) ? new List<string> { "you" } : null);
					if (who == null || who.Count == 0) continue;
					// Needed and Here are sets. A log at two terminals counts once but gets two
					// rows.
					n.Needed.Add(id);
					// The same terminal is recognised by native pointer, not by wrapper.
					bool at = here != null && t.T != null && t.T.Pointer == here.Pointer;
					if (at) n.Here.Add(id);
					string where = t.Name + (at ? " (HERE)" : "");
					string zone = t.ZoneTerm + (t.Dimension != 0 ? $" (DIM {t.Dimension})" : "");
					// Four columns with sharing, three without; Row places them differently.
					n.Rows.Add(n.Others ? Row(file + (t.Listed(file) ? "" : " (unlisted)"), where, zone,
						string.Join(", ", who).ToUpperInvariant())
						: Row(file + (t.Listed(file) ? "" : " (not listed yet)"), where, zone));
				}
			return n;
		}

		/// <summary>LOGS: the logs still needed, listed under the game's list.</summary>
		[HarmonyPatch(typeof(LevelGeneration.LG_ComputerTerminalCommandInterpreter), nameof(LevelGeneration.LG_ComputerTerminalCommandInterpreter.ListLogs))]
		private static class Listed
		{
			private static void Postfix(LevelGeneration.LG_ComputerTerminalCommandInterpreter __instance)
			{
				if (Settings.UnderLogs.On) Listing(__instance);
			}
		}

		/// <summary>At each game start: the line on the terminal's start screen.</summary>
		[HarmonyPatch(typeof(LevelGeneration.LG_ComputerTerminalCommandInterpreter), nameof(LevelGeneration.LG_ComputerTerminalCommandInterpreter.AddInitialTerminalOutput))]
		private static class Started
		{
			private static void Postfix(LevelGeneration.LG_ComputerTerminalCommandInterpreter __instance)
			{
				// Only the queue is tried here. If the welcome isn't queued yet, the terminal gets
				// no line.
				if (Settings.StartScreens.On && Level.Scanned && GameStateManager.CurrentStateName == eGameStateName.InLevel)
					StartLine(__instance, queued: true); // the screen is still in the output queue
			}
		}

		/// <summary>THE COMMAND LOGS.</summary>
		private static void Listing(LevelGeneration.LG_ComputerTerminalCommandInterpreter cmd)
		{
			try
			{
				LevelGeneration.LG_ComputerTerminal here = cmd.m_terminal;

				// Without the list nothing can be told apart, so only the reason is written.
				if (!Logs.Known || Logs.Total == 0) { cmd.AddOutput("Achievement logs: not known yet (the game hasn't logged in to its server)", true); return; }

				string line = "";
				if (Level.Scanned)
				{
					Needs n = Find(here);

					cmd.AddOutput(LevelGeneration.TerminalLineType.ProgressSpinner, "Listing achievement logs still needed in this level", 0.5f, LevelGeneration.TerminalSoundType.None, LevelGeneration.TerminalSoundType.None);
					cmd.AddOutput("", false);
					if (n.Rows.Count == 0) cmd.AddOutput(line = NoneNeeded(n), true);
					else
					{
						cmd.AddOutput(n.Others ? Row("FILE NAME", "TERMINAL", "ZONE", "NEEDED BY") : Row("FILE NAME", "TERMINAL", "ZONE"), true);
						foreach (string row in n.Rows) cmd.AddOutput(row, false);
						cmd.AddOutput("", false);
						// Only the first row goes to the log file.
						line = n.Rows[0];
					}
				}
				// Written even before the level is scanned.
				cmd.AddOutput($"Achievement logs read: {Logs.ReadCount} of {Logs.Total}", true);

				Plugin.L.LogInfo($"LOGS on {(here != null ? here.PublicName : "?")}: {line}");
			}
			catch (Exception e) { Plugin.L.LogError("LOGS: " + e); }
		}

		/// <summary>What an empty list says: no logs in the level at all, or all of them read.</summary>
		private static string NoneNeeded(Needs n)
		{
			if (n.InLevel.Count == 0) return "There are no achievement logs in this level";
			string readers = n.Others ? string.Join(", ", Lobby.Others.Where(m => m.Read != null).Select(m => m.Name)) : "";
			if (n.InLevel.Count == 1) return n.Others ? $"The achievement log in this level is read by you, {readers}" : "The achievement log in this level is read";
			return $"All {n.InLevel.Count} achievement logs in this level are " + (n.Others ? $"read by you, {readers}" : "read");
		}

		/// <summary>The start screen's line: how many logs are still needed in the level, and how many of them at this terminal.</summary>
		private static string StartText(LevelGeneration.LG_ComputerTerminal here)
		{
			Needs n = Find(here);
			if (n.Needed.Count == 0) return NoneNeeded(n);
			string text = n.Needed.Count == 1 ? "There is 1 achievement log still needed in this level" : $"There are {n.Needed.Count} achievement logs still needed in this level";
			// 3 needed, 1 here: "There are 3 achievement logs still needed in this level, 1 in
			// this terminal".
			if (n.Here.Count <= 0) return text;
			return $"{text}, {n.Here.Count} in this terminal";
		}

		/// <summary>Writes the start screen's line, into the output queue or onto the screen, wherever the welcome is found.</summary>
		private static bool StartLine(LevelGeneration.LG_ComputerTerminalCommandInterpreter cmd, bool queued)
		{
			string name = "?";
			try
			{
				LevelGeneration.LG_ComputerTerminal here = cmd.m_terminal;
				if (here == null || !Logs.Known || Logs.Total == 0) return false;
				name = here.PublicName;
				string line = StartText(here);
				// Kept before placing, so the next call replaces this line instead of adding a
				// second one.
				Written.Add(line);
				// The screen is tried only when the queue has no welcome and the call isn't
				// queued.
				if (InQueue(cmd, here, line) || !queued && OnScreen(cmd, here, line)) return true;
				Plugin.L.LogInfo($"start screen of {name}: not found, no line");
				return false;
			}
			catch (Exception e)
			{
				Plugin.L.LogError($"start screen of {name}: {e}");
				return false;
			}
		}

		/// <summary>The line put into the lines still waiting to be written.</summary>
		private static bool InQueue(LevelGeneration.LG_ComputerTerminalCommandInterpreter cmd, LevelGeneration.LG_ComputerTerminal here, string line)
		{
			Il2CppSystem.Collections.Generic.Queue<LevelGeneration.LG_ComputerTerminalCommandInterpreter.TerminalLine> queue = cmd.m_outputQueue;
			if (queue == null || queue.Count == 0) return false;
			var lines = new List<LevelGeneration.LG_ComputerTerminalCommandInterpreter.TerminalLine>(queue.Count);
			while (queue.Count > 0) lines.Add(queue.Dequeue());
			(int at, bool gap) = Place(lines.Select(l => l?.Text).ToList(), here);
			if (at < 0)
			{
				// No welcome found: the queue is put back exactly as it was.
				foreach (LevelGeneration.LG_ComputerTerminalCommandInterpreter.TerminalLine l in lines) queue.Enqueue(l);
				return false;
			}
			for (int i = 0; i < lines.Count; i++)
			{
				if (i == at)
				{
					if (Written.Contains(lines[i].Text))
					{
						lines[i].Text = line;
						// An old line is replaced in place, and its gap is already there.
						gap = false;
					}
					else
					{
						queue.Enqueue(Line(line));
						if (gap) queue.Enqueue(Line(""));
					}
				}
				queue.Enqueue(lines[i]);
			}
			// The place can be just past the last line, so the line is added at the end.
			if (at >= lines.Count)
			{
				queue.Enqueue(Line(line));
				if (gap) queue.Enqueue(Line(""));
			}
			return true;
		}

		/// <summary>The line put into what the screen already shows.</summary>
		private static bool OnScreen(LevelGeneration.LG_ComputerTerminalCommandInterpreter cmd, LevelGeneration.LG_ComputerTerminal here, string line)
		{
			Il2CppSystem.Collections.Generic.List<string> screen = cmd.m_screenBuffer;
			if (screen == null || screen.Count == 0) return false;
			var lines = new List<string>(screen.Count);
			for (int i = 0; i < screen.Count; i++) lines.Add(screen[i]);
			(int at, bool gap) = Place(lines, here);
			if (at < 0) return false;
			// Only a line this mod wrote is overwritten. A game line at that place is pushed down.
			if (at < lines.Count && Written.Contains(lines[at])) screen[at] = line;
			else
			{
				screen.Insert(at, line);
				if (gap) screen.Insert(at + 1, "");
			}
			return true;
		}

		private static LevelGeneration.LG_ComputerTerminalCommandInterpreter.TerminalLine Line(string text) =>
			new LevelGeneration.LG_ComputerTerminalCommandInterpreter.TerminalLine(LevelGeneration.TerminalLineType.Normal, text, 0f, LevelGeneration.TerminalSoundType.None, LevelGeneration.TerminalSoundType.None);

		/// <summary>Where the line goes: after the game's log count under this terminal's welcome, or two lines under the welcome with a gap after it.</summary>
		private static (int At, bool Gap) Place(List<string> lines, LevelGeneration.LG_ComputerTerminal here)
		{
			Regex welcome = Pattern(Text.Get(Welcome)), intro = Pattern(Text.Get(WelcomeIn)), some = Pattern(Text.Get(SomeLogs)); string one = Text.Get(OneLog), name = here.PublicName ?? "";
			// From the end, so the newest welcome on a restarted screen is used.
			for (int i = lines.Count - 1; i >= 0; i--) // the last welcome on the screen
			{
				string l = lines[i];
				// The welcome must name this terminal, so another terminal's welcome is never
				// used.
				if (string.IsNullOrEmpty(l) || !l.Contains(name) || !(welcome.IsMatch(l) || intro.IsMatch(l))) continue;
				// At most three lines under the welcome are searched.
				for (int k = i + 1; k < lines.Count && k <= i + 3; k++) // the game's log count, just under the welcome
					if (lines[k] != null && (lines[k] == one || some.IsMatch(lines[k]))) return (k + 1, false);
				// Welcome at 4 of 10 lines and no count: the line goes at 6, with a gap. A welcome
				// as the last line gives the end.
				return (Math.Min(i + 2, lines.Count), true);
			}
			return (-1,false);
		}

		/// <summary>A language's text as a regular expression matching its line exactly, each {n} matching anything.</summary>
		private static Regex Pattern(string text) => new Regex("^" + string.Join(".*?", Regex.Split(text ?? "", @"\{\d+\}").Select(Regex.Escape)) + "$", RegexOptions.Singleline);

		/// <summary>A table row: each cell at its own position.</summary>
		private static string Row(params string[] cells)
		{
			// Positions are in percent of the line, for TextMeshPro's pos tag. ("a","b","c") gives
			// a at 0%, b at 50% and c at 75%.
			int[] at = cells.Length == 4 ? new[] { 0, 28, 50, 68 } : new[] { 0, 50, 75 };
			return string.Concat(cells.Select((c, i) => $"<pos={at[i]}%>{c}</pos>"));
		}

		/// <summary>
		/// One row per needed file per terminal. The sets hold log ids.
		/// </summary>
		private sealed class Needs
		{
			public bool Others;
			public readonly List<string> Rows = new List<string>();
			public readonly HashSet<uint> InLevel = new HashSet<uint>();
			public readonly HashSet<uint> Needed = new HashSet<uint>();
			public readonly HashSet<uint> Here = new HashSet<uint>();
		}
	}
}
