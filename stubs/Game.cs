// Stand-in for the game's own classes: its data blocks, game states, achievements, texts, the
// level's terminals with their command interpreter, the navigation marker layer and the map.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameData;
using Il2CppInterop.Runtime.InteropTypes;
using Localization;
using UnityEngine;

public enum eGameStateName { Lobby, InLevel }

public static class GameStateManager
{
    /// Set by the host as the game moves between states.
    public static eGameStateName CurrentStateName { get; set; }
}

public class AchievementManager : Il2CppObjectBase
{
    public static AchievementManager Current { get; set; }
    public Il2CppSystem.Collections.Generic.List<AchievementTask> m_allAchievements = new();
}

public class AchievementTask : Il2CppObjectBase { }

/// The achievement for reading every log: all of them, and those read.
public class Achievement_ReadAllLogs : AchievementTask
{
    public Il2CppSystem.Collections.Generic.List<uint> m_allLogs = new();
    public Il2CppSystem.Collections.Generic.List<uint> m_readLogsOnStart = new();
}

public enum NavMarkerOption { WaypointTitle }

public class NavMarker : Il2CppObjectBase
{
    public GameObject TrackingObj;
    public string Title;
    public Color Color;
    public void SetColor(Color color) => Color = color;
}

/// The layer of the markers the player sees in the level.
public class NavMarkerLayer : Il2CppObjectBase
{
    public readonly List<NavMarker> Markers = new();

    public NavMarker PlaceCustomMarker(NavMarkerOption option, GameObject trackingObj, string title)
    {
        var marker = new NavMarker { TrackingObj = trackingObj, Title = title };
        Markers.Add(marker);
        return marker;
    }

    public void RemoveMarker(NavMarker marker)
    {
        Markers.Remove(marker);
        marker.WasCollected = true;
    }
}

public static class GuiManager
{
    public static NavMarkerLayer NavMarkerLayer { get; } = new();
}

namespace GameData
{
    public class GameDataBlockBase<T> : Il2CppObjectBase where T : GameDataBlockBase<T>
    {
        static readonly Dictionary<uint, T> Blocks = new();

        public uint persistentID;
        public string name;

        /// The host: a block the game loads.
        public static void AddBlock(T block) => Blocks[block.persistentID] = block;
        public static bool HasBlock(uint id) => Blocks.ContainsKey(id);
        public static T GetBlock(uint id) => Blocks.TryGetValue(id, out var block) ? block : null;
        public static T[] GetAllBlocks() => Blocks.Values.ToArray();
    }

    public class TextDataBlock : GameDataBlockBase<TextDataBlock> { public string English; }
    public class GameSetupDataBlock : GameDataBlockBase<GameSetupDataBlock> { public Il2CppSystem.Collections.Generic.List<uint> RundownIdsToLoad = new(); }

    public class RundownDataBlock : GameDataBlockBase<RundownDataBlock>
    {
        public Il2CppSystem.Collections.Generic.List<ExpeditionInTierData> TierA = new(), TierB = new(), TierC = new(), TierD = new(), TierE = new();
    }

    public class ExpeditionInTierData : Il2CppObjectBase
    {
        public bool Enabled = true;
        public DescriptiveData Descriptive = new();
        public uint LevelLayoutData, SecondaryLayout, ThirdLayout;
        public bool SecondaryLayerEnabled, ThirdLayerEnabled;
        public Il2CppSystem.Collections.Generic.List<ExpeditionDimensionData> DimensionDatas = new();
    }

    public class DescriptiveData : Il2CppObjectBase
    {
        public string Prefix;
        public bool SkipExpNumberInName;
    }

    public enum eDimensionIndex { Reality }
    public enum eLocalZoneIndex { Zone_0 }

    public class ExpeditionDimensionData : Il2CppObjectBase
    {
        public bool Enabled = true;
        public uint DimensionData;
        public eDimensionIndex DimensionIndex;
    }

    public class DimensionDataBlock : GameDataBlockBase<DimensionDataBlock> { public DimensionData DimensionData = new(); }

    public class DimensionData : Il2CppObjectBase
    {
        public uint LevelLayoutData;
        public Il2CppSystem.Collections.Generic.List<TerminalPlacementData> StaticTerminalPlacements = new();
        public int StaticAliasOverride = -1;
    }

    public class LevelLayoutDataBlock : GameDataBlockBase<LevelLayoutDataBlock>
    {
        public int ZoneAliasStart;
        public Il2CppSystem.Collections.Generic.List<ExpeditionZoneData> Zones = new();
    }

    public class ExpeditionZoneData : Il2CppObjectBase
    {
        public eLocalZoneIndex LocalIndex;
        public int AliasOverride = -1;
        public bool OverrideAliasPrefix;
        public string AliasPrefixOverride, AliasPrefixShortOverride;
        public Il2CppSystem.Collections.Generic.List<TerminalPlacementData> TerminalPlacements = new(), SpecificTerminalSpawnDatas = new();
    }

    /// A terminal the layout places, with the logs on it.
    public class TerminalPlacementData : Il2CppObjectBase { public Il2CppSystem.Collections.Generic.List<TerminalLogFileData> LocalLogFiles = new(); }

    public class TerminalLogFileData : Il2CppObjectBase
    {
        public string FileName;
        public LocalizedText FileContent = new();
    }
}

namespace Localization
{
    public class LocalizedText : Il2CppObjectBase { public uint Id; }

    /// The game's texts, in English, off its text data blocks.
    public static class Text
    {
        static readonly List<(TMPro.TextMeshPro Shown, uint Id)> Shown = new();

        public static string Get(uint id) => GameDataBlockBase<TextDataBlock>.GetBlock(id)?.English ?? "";

        /// A text line that shows a game text, set again on each update.
        internal static void Show(TMPro.TextMeshPro text, uint id)
        {
            Shown.Add((text, id));
            text.text = Get(id);
        }

        /// After a change of language: every text line shows its text again.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateAllTexts()
        {
            foreach (var (shown, id) in Shown) shown.text = Get(id);
        }
    }
}

namespace LevelGeneration
{
    public enum TerminalLineType { Normal, ProgressSpinner }
    public enum TerminalSoundType { None }

    public class LG_NavInfo : Il2CppObjectBase
    {
        public string PrefixLong, PrefixShort;
        public int Number;
    }

    public class LG_Zone : Il2CppObjectBase
    {
        public LG_NavInfo NavInfo;
        public int Alias;
        public eDimensionIndex DimensionIndex;
    }

    public class AIG_CourseNode : Il2CppObjectBase { public LG_Zone m_zone; }

    /// The icon of what it is on, drawn on the map once revealed.
    public class LG_MapLookatRevealer : MonoBehaviour
    {
        static uint _last;
        public uint MapGUIObjID;

        /// The host: the player has looked at it.
        public void Reveal()
        {
            MapGUIObjID = ++_last;
            CellMenu.CM_PageMap.Current.m_mapIcons[MapGUIObjID] = new GameObject("map icon").AddComponent<SpriteRenderer>();
        }
    }

    public class LG_ComputerTerminal : MonoBehaviour
    {
        public string PublicName;
        public AIG_CourseNode SpawnNode;
        public LG_MapLookatRevealer m_mapLookatRevealer;
        public LG_ComputerTerminalCommandInterpreter m_command;
        public readonly Il2CppSystem.Collections.Generic.Dictionary<string, TerminalLogFileData> m_localLogs = new();
        /// Logs on the terminal that its list doesn't show yet.
        public readonly HashSet<string> m_hiddenLogs = new();

        public Il2CppSystem.Collections.Generic.Dictionary<string, TerminalLogFileData> GetLocalLogs() => m_localLogs;
        public bool IsLogVisible(string name) => m_localLogs.ContainsKey(name) && !m_hiddenLogs.Contains(name);
    }

    /// What is typed on a terminal and what it writes: lines queue up and a frame writes them onto the screen.
    public class LG_ComputerTerminalCommandInterpreter : MonoBehaviour
    {
        // the game's texts of the welcome and of the terminal's log count
        const uint OneLog = 4036311054u, SomeLogs = 220098854u, Welcome = 2198173463u;

        public LG_ComputerTerminal m_terminal;
        public Il2CppSystem.Collections.Generic.Queue<TerminalLine> m_outputQueue = new();
        public Il2CppSystem.Collections.Generic.List<string> m_screenBuffer = new();

        public class TerminalLine : Il2CppObjectBase
        {
            public TerminalLine(TerminalLineType type, string text, float time, TerminalSoundType soundStart, TerminalSoundType soundDone) => Text = text;
            public string Text { get; set; }
        }

        /// A line, and an empty one after it with spacing.
        public void AddOutput(string line, bool spacing)
        {
            m_outputQueue.Enqueue(new TerminalLine(TerminalLineType.Normal, line, 0f, TerminalSoundType.None, TerminalSoundType.None));
            if (spacing) m_outputQueue.Enqueue(new TerminalLine(TerminalLineType.Normal, "", 0f, TerminalSoundType.None, TerminalSoundType.None));
        }

        public void AddOutput(TerminalLineType type, string line, float time, TerminalSoundType soundStart, TerminalSoundType soundDone)
            => m_outputQueue.Enqueue(new TerminalLine(type, line, time, soundStart, soundDone));

        /// LOGS: the names of the logs the terminal lists.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ListLogs()
        {
            foreach (var name in m_terminal.m_localLogs.Keys.Where(m_terminal.IsLogVisible)) AddOutput(name, false);
            AddOutput("", false);
        }

        /// The welcome naming the terminal, and how many logs it lists.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddInitialTerminalOutput()
        {
            AddOutput(string.Format(Text.Get(Welcome), m_terminal.PublicName), true);
            var logs = m_terminal.m_localLogs.Keys.Count(m_terminal.IsLogVisible);
            if (logs > 0) AddOutput(logs == 1 ? Text.Get(OneLog) : string.Format(Text.Get(SomeLogs), logs), true);
        }

        void Update()
        {
            while (m_outputQueue.Count > 0) m_screenBuffer.Add(m_outputQueue.Dequeue().Text);
        }
    }
}
