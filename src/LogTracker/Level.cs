using System.Collections.Generic;
using GameData;
using LevelGeneration;
using UnityEngine;

namespace LogTracker;

/// <summary>
/// What is standing on the floor you are on: the level's terminals and the logs on them.
/// </summary>
internal static class Level
{
    /// <summary>
    /// Stays true from the scan until the level is left, so a level is scanned once per stay.
    /// </summary>
    public static bool Scanned { get; private set; }

    public static void Update()
    {
        var inLevel = GameStateManager.CurrentStateName == eGameStateName.InLevel;

        // Leaving the level drops the terminals, so the next level starts from a fresh scan.
        if (inLevel && !Scanned) Scan();
        else if (!inLevel && Scanned) { Terminals.Clear(); Scanned = false; }
    }

    private static void Scan()
    {
        // Set before scanning, so if the scan throws it is not retried every frame.
        Scanned = true;

        foreach (var t in UnityEngine.Object.FindObjectsOfType<LG_ComputerTerminal>())
        {
            var e = new Terminal { T = t, Name = (t.PublicName ?? "").Trim().ToUpperInvariant() };
            var zone = t.SpawnNode != null ? t.SpawnNode.m_zone : null;
            if (zone != null)
            {
                var nav = zone.NavInfo;
                // Long prefix first, then short, then a plain "ZONE".
                var prefix = nav != null && !string.IsNullOrWhiteSpace(nav.PrefixLong) ? nav.PrefixLong.Trim().ToUpperInvariant()
                           : nav != null && !string.IsNullOrWhiteSpace(nav.PrefixShort) ? nav.PrefixShort.Trim().ToUpperInvariant()
                           : "ZONE";
                var alias = nav != null ? nav.Number : zone.Alias;
                e.Zone = $"{prefix} {alias}";
                e.ZoneTerm = $"{prefix}_{alias}";
                e.Dimension = (int)zone.DimensionIndex;
            }

            var logs = t.GetLocalLogs();
            // Only entries with both a file name and content are kept; names are trimmed and
            // upper-cased.
            if (logs != null)
                foreach (var pair in logs)
                    if (pair.Value != null && !string.IsNullOrEmpty(pair.Key))
                        e.Files.Add((pair.Value.FileContent.Id, pair.Key.Trim().ToUpperInvariant()));

            Terminals.Add(e);
        }

        var sb = new System.Text.StringBuilder($"level: {Terminals.Count} terminals");
        // Only logs that Logs counts are written, so before the read lot is known this lists no
        // files.
        foreach (var t in Terminals)
            foreach (var (id, file) in t.Files)
                if (Logs.Counts(id))
                    sb.Append($"; {t.Name} in {t.Zone}{(t.Dimension != 0 ? $" (dimension {t.Dimension})" : "")}: {file} {(Logs.Needed(id) ? "not read" : "read")}{(t.Listed(file) ? "" : ", not listed yet")}");
        Plugin.L.LogInfo(sb.ToString());

        Command.StartScreens(); // going in: tell you what is stood here
    }

    public static readonly List<Terminal> Terminals = new();

    internal sealed class Terminal
    {
        public LG_ComputerTerminal T;
        public string Name;
        public int Dimension;

        /// The id of the terminal's own icon on the map.
        uint _icon;
        public uint Icon
        {
            get
            {
                // Zero stands for "not looked up yet", so while the revealer gives 0 the lookup
                // runs again on every read.
                if (_icon == 0 && T != null)
                {
                    var r = T.m_mapLookatRevealer;
                    if (r != null) _icon = r.MapGUIObjID;
                }
                return _icon;
            }
        }
        public string Zone = "";          // "RESEARCH 11", as the game writes a zone
        public string ZoneTerm = "";      // as a level or a layout writes a certain zone in its text: "RESEARCH_11"
        public readonly List<(uint Id, string File)> Files = new();

        public bool Listed(string file) => T != null && T.IsLogVisible(file);    // on the terminal now
    }
}
