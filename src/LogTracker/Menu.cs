using CellMenu;
using GameData;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace LogTracker;

// Log counts on the rundown menu: under each expedition icon, in the rundown's summary,
// on each rundown button and beside the heat line of the expedition window.
internal static class Menu
{
    private static float _next;
    private static bool _windowSaid;

    private const string Orange = "#E8963C";
    private const string Grey = "#8A9099";
    private const string ReadLabel = "READ LOGS";

    // A copy of a game text line that we write to, with what it shows and where
    internal sealed class Line
    {
        public TMPro.TextMeshPro Text;
        public string Shown;
        public Vector3 At;
    }

    private static readonly Dictionary<nint, Line> Lines = new();

    // the expedition last seen in the open window
    public static ExpeditionInTierData LastExpedition { get; private set; } = null;

    private static CM_Item _readButton;
    private static TMPro.TextMeshPro _readText;

    public static void Update()
    {
        // At most four refreshes a second; unscaled time keeps this running while the game's time
        // scale is zero or slowed.
        if (Time.unscaledTime < _next) return;
        _next = Time.unscaledTime + 0.25f;

        var page = MainMenuGuiLayer.Current?.PageRundownNew;
        if (page == null || !page.gameObject.activeInHierarchy) return;

        // until the logs are known, no counts and no read button
        var ready = Logs.Known && Logs.Total > 0;
        // Counts follow their setting, but the read button only needs the logs to be known.
        var on = Settings.Counts.On && ready;

        Icons(page, on);
        Summary(page, on);
        Window(page, on);
        Selections(page, on);
        ReadButton(page, ready);
    }

    private static string Count(int read, int all)
        => $"<color={(read < all ? Orange : Grey)}>{read}/{all}</color>";

    private static string Badge(int read, int all)
    {
        // Null when the expedition has no logs, or when all are read and the LevelsDone setting is
        // off.
        if (all <= 0 || read >= all && !Settings.LevelsDone.On) return null;
        return $"<color={(read < all ? Orange : Grey)}>LOGS {read}/{all}</color>";
    }

    // The count under each expedition icon
    private static void Icons(CM_PageRundown_New page, bool on)
    {
        var list = page.m_expIconsAll;
        if (list == null) return;

        for (int i = 0; i < list.Count; i++)
        {
            var icon = list[i];
            var status = icon?.m_statusText;
            if (status == null) continue;

            string shown = null;
            // A status text that already holds a <br> gets no badge.
            if (on && !icon.IsHidden && !Written(status))
            {
                var (read, all) = Logs.Count(Logs.In(icon.DataBlock));
                shown = Badge(read, all);
            }

            // Get gives null when no copy exists and none is wanted, so nothing is made just to be
            // hidden.
            var line = Get(icon, status, status.transform.parent, "expedition", shown != null);
            if (line == null) continue;

            // below the status text, one line further when the hosting friends line shows
            var hosting = icon.m_hostingFriendsCountText;
            var at = status.transform.localPosition;
            var gap = hosting != null ? at.y - hosting.transform.localPosition.y : 0f;
            // A gap under 5, or no hosting line, falls back to 30.
            if (gap < 5f) gap = 30f;

            // Status at y 0 and hosting at y -30 give a gap of 30: the count goes to -60 while
            // hosting shows, else to -30.
            Set(line, shown, new Vector3(at.x, at.y - gap * (Showing(hosting) ? 2f : 1f), at.z));
        }
    }

    // The totals in the rundown's header
    private static void Summary(CM_PageRundown_New page, bool on)
    {
        var marker = page.m_tierMarkerSectorSummary;
        var header = marker != null ? marker.m_header : null;
        if (header == null) return;

        string shown = null;
        if (on && page.m_currentRundownData != null)
        {
            var (read, all) = Logs.InRundown(page.m_currentRundownData.persistentID);
            // For example "LOGS 3/10 IN THIS RUNDOWN, 40/120 IN ALL", or only the overall count
            // when the rundown has none.
            shown = (all > 0 ? "LOGS " + Count(read, all) + " IN THIS RUNDOWN, " : "LOGS ")
                  + Count(Logs.ReadCount, Logs.Total) + " IN ALL";
        }

        var line = Get(marker, header, header.transform.parent, "rundown summary", shown != null);
        if (line == null) return;

        // above the header, by most of its height
        var size = header.rectTransform.sizeDelta.y * header.transform.localScale.y * 0.8f;
        if (size < 5f) size = 35f;
        Set(line, shown, header.transform.localPosition + new Vector3(0f, size, 0f));
    }

    // The expedition in more detail, before taking it
    private static void Window(CM_PageRundown_New page, bool on)
    {
        var win = page.m_expeditionWindow;
        var title = win != null ? win.m_artifactHeatTitle : null;
        if (title == null) return;

        var open = win.gameObject.activeInHierarchy;
        if (open && win.m_data != null) LastExpedition = win.m_data;

        string shown = null;
        if (on && open)
        {
            // the logs of the expedition the window shows
            var list = Logs.In(win.m_data);
            var (read, all) = Logs.Count(list);
            if (all > 0)
            {
                shown = $"Logs: <color=yellow>{read} / {all}</color>   {MissingText(list)}";

                // what the others in the lobby have read of these
                if (Settings.OthersNeed.On && Lobby.Sharing)
                {
                    var parts = new List<string>();
                    foreach (var member in Lobby.Others)
                    {
                        if (member.Read == null) continue;
                        var (them, sum) = Logs.Count(list, member.Read);
                        parts.Add(member.Name + " " + Count(them, sum));
                    }
                    shown += "   " + string.Join(", ", parts);
                }
            }
        }

        // Taken before Get, which puts a new entry in for each new copy, so the font setup below
        // runs once per new copy.
        Lines.TryGetValue(win.Pointer, out var before);
        var line = Get(win, title, title.transform, "window", shown != null);
        if (line == null) return;

        // One line that shrinks its font to fit, down to half size, rather than wraps
        var text = line.Text;
        if (line != before)
        {
            text.enableWordWrapping = false;
            // A font of 20 can shrink to 10.
            text.fontSizeMax = text.fontSize;
            text.fontSizeMin = text.fontSize * 0.5f;
            text.enableAutoSizing = true;
        }
        // The position is ignored here, as Set returns after hiding.
        if (shown == null) { Set(line, null, Vector3.zero); return; }

        // Beside the heat line, on its right up to the right edge of its panel
        var heat = title.rectTransform;
        var area = text.rectTransform;
        var panel = title.transform.parent != null
            ? title.transform.parent.TryCast<RectTransform>() : null;

        // Where the heat title's text ends, plus 25. With pivot 0.5, width 200 and preferred width
        // 120, x is -100 + 120 + 25 = 45.
        float x = -heat.pivot.x * heat.rect.width + title.preferredWidth + 25f;
        // Kept above zero for the division below.
        float scale = Math.Max(title.transform.localScale.x, 0.01f);
        // The panel's right edge, 5 in, in the title's own units; a missing panel, or one 100 wide
        // or less, gives 330 past x.
        var right = panel != null && panel.rect.width > 100f
            ? (panel.rect.xMax - 5f - title.transform.localPosition.x) / scale
            : x + 330f;

        var width = Math.Max(right - x, 100f);
        // Resized only on a real change, so the text is not laid out again on every run.
        if (Math.Abs(area.sizeDelta.x - width) > 0.5f)
            area.sizeDelta = new Vector2(width, area.sizeDelta.y);

        // The line's pivot x is relative to its own width, the line starts at x + its left edge
        Set(line, shown, new Vector3(x + area.pivot.x * width, 0f, 0f));

        // Logged once, on the first placement.
        if (_windowSaid) return;
        _windowSaid = true;
        Plugin.L.LogInfo($"menu: the window's logs from x {x:0} to {x + width:0}"
                       + $" beside the heat line (its part {(panel != null ? panel.rect.width : 0f):0}"
                       + $" wide), font {text.fontSize:0.#}: {shown}");
    }

    // what is left of this level's logs
    private static string MissingText(List<Logs.Place> places)
    {
        var ids = new HashSet<uint>();
        var order = new List<string>();
        var counts = new Dictionary<string, int>();
        foreach (var place in places)
        {
            // Only logs still needed, each id once; order keeps the first-seen order of places.
            if (!Logs.Needed(place.Id) || !ids.Add(place.Id)) continue;
            if (!counts.ContainsKey(place.Where)) { counts[place.Where] = 0; order.Add(place.Where); }
            counts[place.Where]++;
        }
        if (order.Count == 0) return "all read";

        // Mission 2102 357 and 2102 358 as 2102 357, 358
        var sb = new StringBuilder("missing: ");
        string to = null;
        foreach (var where in order)
        {
            var sp = where.LastIndexOf(' ');
            var mission = sp > 0 ? where.Substring(0, sp) : where;
            var number = sp > 0 ? where.Substring(sp + 1) : "";
            // Only a place whose last word is a whole number can join the one before it.
            var same = sp > 0 && int.TryParse(number, out _);

            if (same && mission == to) sb.Append(", ").Append(number);
            else { if (to != null) sb.Append(", "); sb.Append(where); }
            if (counts[where] > 1) sb.Append(" x").Append(counts[where]);

            // A place that doesn't end in a number breaks the run, so the next is written in full.
            to = same ? mission : null;
        }
        return sb.ToString();
    }

    // The count on each rundown button
    private static void Selections(CM_PageRundown_New page, bool on)
    {
        var list = page.m_rundownSelections;
        if (list == null) return;

        for (int i = 0; i < list.Count; i++)
        {
            var selection = list[i];
            var friends = selection?.m_hostingFriendsCountText;
            if (friends == null) continue;

            string shown = null;
            if (on && !Written(selection.m_rundownText)
                   && RundownId(selection.RundownKey, out var id))
            {
                var (read, all) = Logs.InRundown(id);
                shown = Badge(read, all);
            }

            var line = Get(selection, friends, friends.transform.parent, "rundown button", shown != null);
            if (line == null) continue;

            // in place of the hosting friends line, or one line below it while that shows
            var text = selection.m_rundownText;
            var at = friends.transform.localPosition;
            var gap = text != null ? text.transform.localPosition.y - at.y : 0f;
            // A gap under 5, or no rundown text, falls back to 22.
            if (gap < 5f) gap = 22f;

            Set(line, shown, Showing(friends) ? at - new Vector3(0f, gap, 0f) : at);
        }
    }

    private static bool RundownId(string key, out uint id)
    {
        id = 0;
        if (string.IsNullOrEmpty(key)) return false;
        var cut = key.LastIndexOf('_');
        // "Local_12" gives 12; a key without '_' is parsed whole; anything not a number gives
        // false.
        return uint.TryParse(cut >= 0 ? key.Substring(cut + 1) : key, out id);
    }

    // One button next to the page's own ones: a copy of one of them, so it takes its size,
    // font and materials from the game, with its own click that opens the reader.
    private static void ReadButton(CM_PageRundown_New page, bool on)
    {
        var buttons = new CM_Item[]
        {
            page.m_creditsButton, page.m_aboutTheRundownButton, page.m_discordButton
        };

        // the end of the group, where our button belongs
        CM_Item bottom = null;
        // The button with the highest y among those sharing the first found button's parent.
        foreach (var button in buttons)
            if (button != null && (bottom == null
                || button.transform.parent == bottom.transform.parent
                   && button.transform.localPosition.y > bottom.transform.localPosition.y))
                bottom = button;
        if (bottom == null) return;

        // Made again when missing, destroyed by the game, or when the group moved under another
        // parent.
        if (_readButton == null || _readButton.WasCollected
            || _readButton.transform.parent != bottom.transform.parent)
        {
            // None is made while the logs aren't ready.
            if (!on) return;

            var go = UnityEngine.Object.Instantiate(bottom.gameObject, bottom.transform.parent);
            go.name = "LogTracker read logs";
            _readButton = go.GetComponent<CM_Item>();
            if (_readButton == null) { UnityEngine.Object.Destroy(go); return; }

            // a copy of a button keeps the game's click action; ours opens ours
            _readButton.m_onBtnPress = new UnityEngine.Events.UnityEvent();
            _readButton.OnBtnPressCallback += Il2CppInterop.Runtime.DelegateSupport
                .ConvertDelegate<Il2CppSystem.Action<int>>(new System.Action<int>(_ => Reader.Open()));

            _readText = go.GetComponent<TMPro.TextMeshPro>() ?? go.GetComponentInChildren<TMPro.TextMeshPro>();

            // the spacing of the group's buttons
            const float fallback = 68f;
            float gap = fallback;
            foreach (var button in buttons)
            {
                if (button == null || button.Pointer == bottom.Pointer
                    || button.transform.parent != bottom.transform.parent) continue;
                var g = bottom.transform.localPosition.y - button.transform.localPosition.y;
                if (g > 30f && g < gap) gap = g;
            }

            go.transform.localPosition = bottom.transform.localPosition + new Vector3(0f, gap, 0f);
            _readButton.SetText(ReadLabel);

            Plugin.L.LogInfo($"menu: {ReadLabel} added, {gap:0} above {bottom.name}");
        }

        // shown along with the game's own button
        var want = on && bottom.gameObject.activeInHierarchy;
        if (_readButton.gameObject.activeSelf != want) _readButton.gameObject.SetActive(want);
        // Set again when the game rewrites the copied label.
        if (want && _readText != null && _readText.text != ReadLabel) _readButton.SetText(ReadLabel);
    }


    private static bool Showing(TMPro.TextMeshPro t)
        => t != null && t.gameObject.activeInHierarchy && !string.IsNullOrWhiteSpace(t.text);

    private static bool Written(TMPro.TextMeshPro t)
        => t != null && t.text != null && t.text.IndexOf("<br>", StringComparison.OrdinalIgnoreCase) >= 0;

    // A copy of a game text line, so the text has the same font and size as the game's own;
    // one per owner, kept by the owner's pointer.
    internal static Line Get(Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase owner,
                            TMPro.TextMeshPro like, Transform parent, string name, bool want)
    {
        // Kept only while the copy exists under the same parent; otherwise a new copy takes over
        // the entry.
        if (Lines.TryGetValue(owner.Pointer, out var line) && line.Text != null
            && line.Text.transform.parent == parent) return line;
        if (!want) return null;

        var copy = UnityEngine.Object.Instantiate(like.gameObject, parent);
        copy.name = "LogTracker " + name;

        line = new Line
        {
            Text = copy.GetComponent<TMPro.TextMeshPro>(),
            At = new Vector3(float.NaN, 0f, 0f),     // so the first Set always places it
        };
        if (line.Text == null) { UnityEngine.Object.Destroy(copy); return null; }

        Lines[owner.Pointer] = line;
        return line;
    }

    internal static void Set(Line line, string text, Vector3 at)
    {
        var t = line.Text;
        var want = text != null;
        // Hidden rather than destroyed, so the copy is reused when wanted again.
        if (t.gameObject.activeSelf != want) t.gameObject.SetActive(want);
        if (!want) return;

        // Assigned only on change, so TextMeshPro doesn't redo its layout on each run.
        if (line.At != at) { t.transform.localPosition = at; line.At = at; }
        if (line.Shown != text) { t.text = text; line.Shown = text; }
    }
}
