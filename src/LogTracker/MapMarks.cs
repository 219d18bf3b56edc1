using System.Collections.Generic;
using System.Linq;
using CellMenu;
using UnityEngine;

namespace LogTracker;

/// <summary>
/// On the game's map, the icons of the terminals holding a log still needed, in the marker colour.
/// </summary>
internal static class MapMarks
{
    private static float _next;

    // the colour each tinted icon had before, by icon id
    private static readonly Dictionary<uint, Color> Own = new();

    public static void Update()
    {
        // At most two looks a second, on unscaled time.
        if (Time.unscaledTime < _next) return;
        _next = Time.unscaledTime + 0.5f;

        var icons = CM_PageMap.Current?.m_mapIcons;
        if (icons == null) return;

        // Icons not revealed yet are 0, which Api.OnMap never marks.
        var marked = Level.Terminals.Select(t => t.Icon).Where(Api.OnMap).ToHashSet();
        foreach (var id in marked)
        {
            if (!icons.TryGetValue(id, out var icon) || icon == null) continue;
            if (!Own.ContainsKey(id)) Own[id] = icon.color;
            // Assigned only on a change.
            if (icon.color != Settings.MarkerColour) icon.color = Settings.MarkerColour;
        }

        // One no longer marked gets its own colour back.
        foreach (var id in Own.Keys.Where(id => !marked.Contains(id)).ToList())
        {
            if (icons.TryGetValue(id, out var icon) && icon != null && icon.color != Own[id]) icon.color = Own[id];
            Own.Remove(id);
        }
    }
}
