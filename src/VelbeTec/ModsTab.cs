using System;
using System.Collections.Generic;
using BepInEx.Logging;
using CellMenu;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace VelbeTec
{
    /// <summary>
    /// One "mods" tab in the in-game settings, shared by the mods of this pack. It is made right after
    /// the game's gamepad mapping submenu, and it is named and tinted so that it stands apart from the game's own tabs.
    /// </summary>
    internal static class ModsTab
    {
        public const string Name = "MELRAVEL'S MODS";
        /// <summary>
        /// A number outside the game's own submenu list, cast into its enum; CreateSubmenu gets it
        /// as the tab's id.
        /// </summary>
        public const eSettingsSubMenuId Id = (eSettingsSubMenuId)98000;

        /// <summary>
        /// Both the window and the button carry this name. Window() and Named() find them again by
        /// it, so no reference to either is kept.
        /// </summary>
        private const string Marker = "VelbeTecTab";
        /// <summary>The game's text id the submenu is made with.</summary>
        private const uint GameText = 68u;
        /// <summary>The tint of the tab's sprites.</summary>
        private static readonly Color Frame = new Color(168f / 255f, 21f / 255f, 43f / 255f, 1f);
        /// <summary>The tint of the tab's texts.</summary>
        private static readonly Color Text = new Color(210f / 255f, 26f / 255f, 54f / 255f, 1f);

        private static readonly ManualLogSource L = BepInEx.Logging.Logger.CreateLogSource(typeof(ModsTab).Assembly.GetName().Name + " settings tab");
        private static CM_PageSettings _page;
        /// <summary>
        /// One cap for every handler here: after five errors in all, nothing more is logged.
        /// </summary>
        private static int _errors;

        /// <summary>The tab is made after the game makes its gamepad mapping submenu.</summary>
        [HarmonyPatch(typeof(CM_PageSettings), nameof(CM_PageSettings.CreateKeyMappingSubMenu))]
        private static class AfterGamepad
        {
            /// <summary>
            /// Runs after other postfixes on this method.
            /// </summary>
            [HarmonyPriority(Priority.Last)]
            private static void Postfix(CM_PageSettings __instance, eSettingsSubMenuId subMenuId)
            {
                // GAMEPAD MAPPING (7)
                if (subMenuId != eSettingsSubMenuId.Gamepad) return;

                // A failure is caught so it never reaches the game's own submenu creation.
                try { Make(__instance); }
                catch (Exception e) { if (_errors++ < 5) L.LogError($"{Name}: the tab not made: {e}"); }
            }
        }

        /// <summary>The name is set again after each change of the game's texts, so the game's own text never comes back.</summary>
        [HarmonyPatch(typeof(Localization.Text), nameof(Localization.Text.UpdateAllTexts))]
        private static class Texts
        {
            private static void Postfix()
            {
                // Named() returns at once while no window has the marker, so a text change before
                // the tab exists does nothing.
                try { Named(); }
                catch (Exception e) { if (_errors++ < 5) L.LogError($"{Name}: the tab's name: {e.Message}"); }
            }
        }

        private static void Make(CM_PageSettings page)
        {
            // Kept for Window() and Named(), which the text patch calls without a page.
            _page = page;
            // A page that already has a marked window is left as it is. A new page has none and
            // gets the tab again.
            if (Window() != null) return; // not twice

            // The items there before the game makes the submenu: the one that is new afterwards is the tab's button.
            var before = new HashSet<IntPtr>();
            // Compared by native pointer, as the same game object may come back as a different
            // managed wrapper.
            foreach (CM_Item i in page.GetComponentsInChildren<CM_Item>(true)) before.Add(i.Pointer);

            page.CreateSubmenu(GameText, Id, new Il2CppSystem.Collections.Generic.List<iSettingsFieldData>(), true, false);

            Il2CppSystem.Collections.Generic.List<CM_ScrollWindow> windows = page.m_allSettingsWindows;
            // This relies on CreateSubmenu appending its window to m_allSettingsWindows.
            CM_ScrollWindow window = windows != null && windows.Count > 0 ? windows[windows.Count - 1] : null; // the one it just made: the last in the list
            CM_Item tab = null;
            foreach (CM_Item i in page.GetComponentsInChildren<CM_Item>(true))
            {
                if (before.Contains(i.Pointer)) continue; // the game's
                if (i.TryCast<CM_ScrollWindow>() != null) continue; // a pane, not the item next to it
                // The new window's own contents are new as well, so they are skipped too.
                if (window != null && i.transform.IsChildOf(window.transform)) continue;
                tab = i;
                // Only the first new item left over is taken. With several, the order
                // GetComponentsInChildren gives decides.
                break;
            }
            // Nothing is renamed here, so Window() stays null and the next gamepad submenu tries
            // again.
            if (window == null || tab == null) { L.LogError($"{Name}: the game's new tab not found (window {window != null}, button {tab != null})"); return; }

            window.gameObject.name = Marker; // the name the window is found by again
            tab.gameObject.name = Marker;    // Named() finds the one item with the marker that is not the window
            Named();
            Tint(tab);
            L.LogInfo($"{Name}: the tab made in the settings after GAMEPAD MAPPING");
        }

        /// <summary>
        /// Tints the tab's button: its texts, its sprites, its hover sprite and every colour it switches between.
        /// </summary>
        public static void Tint(CM_Item tab)
        {
            if (tab == null) return;
            try
            {
                foreach (TextMeshPro t in tab.GetComponentsInChildren<TextMeshPro>(true)) t.color = As(Text, t.color);
                foreach (SpriteRenderer s in tab.GetComponentsInChildren<SpriteRenderer>(true)) s.color = As(Frame, s.color);
                if (tab.m_hoverSprite != null) tab.m_hoverSprite.color = As(Frame, tab.m_hoverSprite.color);
                tab.m_spriteColorOrg = As(Frame, tab.m_spriteColorOrg);
                tab.m_spriteColorOut = As(Frame, tab.m_spriteColorOut);
                tab.m_spriteColorOver = As(Frame, tab.m_spriteColorOver);
                tab.m_customSpriteDefaultColor = As(Frame, tab.m_customSpriteDefaultColor);
                tab.m_customSpriteHoverColor = As(Frame, tab.m_customSpriteHoverColor);
                // Text colours take the text tint, not the frame tint.
                Each(tab.m_textColorOrg);
                Each(tab.m_textColorOut);
                Each(tab.m_textColorOver);
            }
            catch (Exception e) { if (_errors++ < 5) L.LogError($"{Name}: a tab not tinted: {e.Message}"); }
        }

        /// <summary>The tint, with the alpha the colour had: each slot keeps its own shade.</summary>
        private static Color As(Color tint, Color was) => new Color(tint.r, tint.g, tint.b, was.a);

        /// <summary>Tints each colour of a game array, keeping its alpha.</summary>
        private static void Each(Il2CppStructArray<Color> colours)
        {
            if (colours == null) return;
            // Written back into the game's own array, so the item reads the tinted colours.
            for (int i = 0; i < colours.Length; i++) colours[i] = As(Text, colours[i]);
        }

        /// <summary>
        /// The settings window of this tab, found by its marker name.
        /// </summary>
        private static CM_ScrollWindow Window()
        {
            // A collected page counts as no window, and a new tab can be made on the next page.
            Il2CppSystem.Collections.Generic.List<CM_ScrollWindow> windows = _page != null && !_page.WasCollected ? _page.m_allSettingsWindows : null;
            if (windows == null) return null;
            for (int i = 0; i < windows.Count; i++) if (windows[i] != null && windows[i].gameObject.name == Marker) return windows[i];
            return null;
        }

        /// <summary>
        /// Puts the tab's name on its window and on its button.
        /// </summary>
        private static void Named()
        {
            CM_ScrollWindow window = Window();
            if (window == null) return;
            window.SetText(Name);
            // the button is told apart from the window by its type, as both carry the marker
            foreach (CM_Item i in _page.GetComponentsInChildren<CM_Item>(true))
                if (i.gameObject.name == Marker && i.TryCast<CM_ScrollWindow>() == null) { i.SetText(Name); return; }
        }

        public static class Order
        {
            public const int CouchCoop = 800;
            public const int PadAssist = 700;
            public const int Map3D = 600;
            public const int LogTracker = 500;
            public const int Boosters = 400;
        }
    }
}
