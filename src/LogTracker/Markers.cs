using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LogTracker;

/// <summary>
/// A marker in the level on each terminal holding a log still needed, titled with those files.
/// </summary>
internal static class Markers
{
    private static readonly List<NavMarker> Placed = new();

    // what the markers were placed for: the read lot, the lobby, the level and the colour
    private static (int, int, bool, Color) _for;

    public static void Update()
    {
        var level = Level.Scanned && Logs.Known && Logs.Total > 0;
        // Redone only on a change, not every frame.
        var now = (Logs.Version, Lobby.Version, level, Settings.MarkerColour);
        if (now == _for) return;
        _for = now;

        foreach (var marker in Placed) GuiManager.NavMarkerLayer.RemoveMarker(marker);
        Placed.Clear();
        if (!level) return;

        // The rule Api.OnMap uses: with sharing, a log anyone in the lobby needs; otherwise only yours.
        bool others = Settings.OthersNeed.On && Lobby.Sharing;
        foreach (var t in Level.Terminals)
        {
            var files = t.Files.Where(f => others ? Logs.Wanted(f.Id) : Logs.Needed(f.Id)).Select(f => f.File).ToList();
            if (t.T == null || files.Count == 0) continue;

            var marker = GuiManager.NavMarkerLayer.PlaceCustomMarker(NavMarkerOption.WaypointTitle, t.T.gameObject, string.Join(", ", files));
            marker.SetColor(Settings.MarkerColour);
            Placed.Add(marker);
        }
        Plugin.L.LogInfo($"markers: {Placed.Count} of {Level.Terminals.Count} terminals marked");
    }
}
