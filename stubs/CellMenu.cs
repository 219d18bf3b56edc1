// Stand-in for the game's menus: its buttons, the rundown page and its parts, the settings page
// with its submenus, and the map.
using System.Runtime.CompilerServices;
using GameData;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Il2CppSystem.Collections.Generic;

namespace CellMenu
{
    public class CM_Item : MonoBehaviour
    {
        public int m_ID;
        public UnityEvent m_onBtnPress = new();
        public Il2CppSystem.Action<int> OnBtnPressCallback;
        public SpriteRenderer m_hoverSprite;
        public Color m_spriteColorOrg, m_spriteColorOut, m_spriteColorOver, m_customSpriteDefaultColor, m_customSpriteHoverColor;
        public Il2CppStructArray<Color> m_textColorOrg, m_textColorOut, m_textColorOver;

        /// The host: the player clicks the button.
        public void OnBtnPress()
        {
            m_onBtnPress?.Invoke();
            OnBtnPressCallback?.Invoke(m_ID);
        }

        /// Its label: the first text under it.
        public void SetText(string text)
        {
            var label = GetComponentsInChildren<TextMeshPro>(true);
            if (label.Length > 0) label[0].text = text;
        }
    }

    public class CM_ScrollWindow : CM_Item { }

    public class MainMenuGuiLayer : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        public static MainMenuGuiLayer Current { get; set; }
        public CM_PageRundown_New PageRundownNew;
    }

    public class CM_PageRundown_New : MonoBehaviour
    {
        public List<CM_ExpeditionIcon_New> m_expIconsAll = new();
        public CM_RundownTierMarker m_tierMarkerSectorSummary;
        public RundownDataBlock m_currentRundownData;
        public CM_ExpeditionWindow m_expeditionWindow;
        public List<CM_RundownSelection> m_rundownSelections = new();
        public CM_Item m_creditsButton, m_aboutTheRundownButton, m_discordButton;
    }

    public class CM_ExpeditionIcon_New : MonoBehaviour
    {
        public ExpeditionInTierData DataBlock;
        public bool IsHidden;
        public TextMeshPro m_statusText, m_hostingFriendsCountText;
    }

    public class CM_RundownTierMarker : MonoBehaviour { public TextMeshPro m_header; }

    public class CM_ExpeditionWindow : MonoBehaviour
    {
        public ExpeditionInTierData m_data;
        public TextMeshPro m_artifactHeatTitle;
    }

    public class CM_RundownSelection : MonoBehaviour
    {
        public string RundownKey;
        public TextMeshPro m_rundownText, m_hostingFriendsCountText;
    }

    public enum eSettingsSubMenuId { Gamepad = 7 }

    public interface iSettingsFieldData { }

    public class CM_PageSettings : MonoBehaviour
    {
        public List<CM_ScrollWindow> m_allSettingsWindows = new();

        /// The submenu of the key or button mapping, named by a game text.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateKeyMappingSubMenu(uint textId, eSettingsSubMenuId subMenuId)
            => CreateSubmenu(textId, subMenuId, new List<iSettingsFieldData>(), true, false);

        /// A window of the fields, and a tab button that opens it, both named by the game text.
        public void CreateSubmenu(uint textId, eSettingsSubMenuId id, List<iSettingsFieldData> fields, bool scrollable, bool hidden)
        {
            m_allSettingsWindows.Add(Make<CM_ScrollWindow>("window", textId));
            Make<CM_Item>("tab", textId).gameObject.AddComponent<SpriteRenderer>();
        }

        T Make<T>(string name, uint textId) where T : CM_Item
        {
            var go = new GameObject(name);
            go.transform.parent = transform;
            var label = new GameObject("text");
            label.transform.parent = go.transform;
            var text = label.AddComponent<TextMeshPro>();
            Localization.Text.Show(text, textId);
            var item = go.AddComponent<T>();
            // the colours its text switches between: as it is, hovered, and left
            item.m_textColorOrg = new(new[] { text.color });
            item.m_textColorOver = new(new[] { text.color });
            item.m_textColorOut = new(new[] { text.color });
            return item;
        }
    }

    /// The map of the level, with the icons revealed on it, by id.
    public class CM_PageMap : MonoBehaviour
    {
        public static CM_PageMap Current { get; set; }
        public Dictionary<uint, SpriteRenderer> m_mapIcons = new();
    }
}
