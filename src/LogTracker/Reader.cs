using System;
using System.Collections.Generic;
using CellMenu;
using GameData;
using UnityEngine;

namespace LogTracker;

/// <summary>
/// The logs you have read, to read again: READ LOGS on the rundown page opens it, a log a page.
/// Right and Left arrow turn the page, Escape closes it.
/// </summary>
internal static class Reader
{
    // every read log once, with the expedition it is first found in and that expedition's name
    private static readonly List<(ExpeditionInTierData Exp, string Name, Logs.Place Place)> Pages = new();
    private static bool _open;
    private static int _at;
    private static int _version;

    public static void Open()
    {
        Build();
        // At the first read log of the expedition last seen in the window; else at the first.
        var last = Menu.LastExpedition;
        _at = last == null ? 0 : Math.Max(0, Pages.FindIndex(p => p.Exp.Pointer == last.Pointer));
        _open = true;
        Plugin.L.LogInfo(Pages.Count == 0 ? "reader: opened, no logs read"
            : $"reader: opened at {Pages[_at].Name} {Pages[_at].Place.File}, {Pages.Count} logs read");
    }

    public static void Update()
    {
        if (!_open) return;

        var page = MainMenuGuiLayer.Current?.PageRundownNew;
        var like = page?.m_tierMarkerSectorSummary?.m_header;
        // Closes when the rundown page is not showing, or on Escape.
        if (like == null || !page.gameObject.activeInHierarchy || Input.GetKeyDown(KeyCode.Escape))
        {
            _open = false;
            // Get gives null when there is no copy, so nothing is made just to be hidden.
            var shown = like != null ? Menu.Get(page, like, page.transform, "reader", false) : null;
            if (shown != null) Menu.Set(shown, null, Vector3.zero);
            Plugin.L.LogInfo("reader: closed");
            return;
        }

        // Built again when the read lot changed, at the same log.
        if (_version != Logs.Version)
        {
            var id = _at < Pages.Count ? Pages[_at].Place.Id : 0;
            Build();
            _at = Math.Max(0, Pages.FindIndex(p => p.Place.Id == id));
        }
        if (Input.GetKeyDown(KeyCode.RightArrow)) _at++;
        if (Input.GetKeyDown(KeyCode.LeftArrow)) _at--;
        _at = Math.Clamp(_at, 0, Math.Max(Pages.Count - 1, 0));

        var line = Menu.Get(page, like, page.transform, "reader", true);
        if (line != null) Menu.Set(line, Shown(), Vector3.zero);
    }

    // In the order of the rundowns the game loads, their expeditions and the places in them.
    private static void Build()
    {
        _version = Logs.Version;
        Pages.Clear();
        var seen = new HashSet<uint>();
        foreach (var rundown in Logs.RundownIds())
            foreach (var (exp, name) in Logs.Expeditions(rundown))
                foreach (var place in Logs.In(exp))
                    if (Logs.IsRead(place.Id) && seen.Add(place.Id)) Pages.Add((exp, name, place));
    }

    // The page: where the log is and which of how many, then its own text.
    private static string Shown()
    {
        if (Pages.Count == 0) return "No logs read yet: the logs you read show here to read again.   [Esc] close";
        var (_, name, place) = Pages[_at];
        return $"{name}  {place.Where}  {place.File}   {_at + 1} of {Pages.Count}   [Left] [Right] [Esc]\n\n"
             + Localization.Text.Get(place.Id);
    }
}
