// The host's part of the start: what the loader does (make the plug-in and call Load) and a small
// world of the game, in the stand-in of stubs/, with its frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using CellMenu;
using GameData;
using LevelGeneration;
using SNetwork;
using Steamworks;
using TMPro;
using UnityEngine;

public sealed class World
{
    public const uint Welcome = 2198173463u, SomeLogs = 220098854u, OneLog = 4036311054u, GamepadText = 7001u;
    public const ulong LobbyId = 900, Me = 1, Mate = 2;

    public readonly Achievement_ReadAllLogs Achievement = new();
    public readonly ExpeditionInTierData Expedition = new() { LevelLayoutData = 10, SecondaryLayerEnabled = true, SecondaryLayout = 11 };
    public readonly CM_PageRundown_New Page;
    public readonly CM_PageSettings SettingsPage = new GameObject("settings page").AddComponent<CM_PageSettings>();
    public readonly List<LG_ComputerTerminal> Terminals = new();
    readonly string _config;

    /// The game as it starts: its texts and data blocks, the achievement, the rundown page, the
    /// settings page, the map and a Steam lobby with one mate who shares a read list.
    public World(string config)
    {
        _config = config;
        foreach (var (id, text) in new[] {
            (Welcome, "Welcome to {0}"), (SomeLogs, "There are {0} logs on this terminal"), (OneLog, "There is 1 log on this terminal"),
            (GamepadText, "GAMEPAD MAPPING"), (68u, "MODS"),
            (101u, "Day 12. The lift is down again."), (102u, "Day 13. Someone is in the vents."),
            (103u, "Day 14. Don't open the doors."), (104u, "Day 15. Nobody came back.") })
            GameDataBlockBase<TextDataBlock>.AddBlock(new TextDataBlock { persistentID = id, English = text });

        Expedition.Descriptive.Prefix = "R1A";
        var rundown = new RundownDataBlock { persistentID = 1, name = "Rundown 1" };
        rundown.TierA.Add(Expedition);
        GameDataBlockBase<RundownDataBlock>.AddBlock(rundown);
        var setup = new GameSetupDataBlock { persistentID = 1 };
        setup.RundownIdsToLoad.Add(1);
        GameDataBlockBase<GameSetupDataBlock>.AddBlock(setup);
        // ZONE 11 holds logs 101 and 102 on one terminal, ZONE 12 log 103, secondary ZONE 5 log 104.
        Layout(10, 10, (1, 101, "LOG-1101"), (1, 102, "LOG-1102"), (2, 103, "LOG-1203"));
        Layout(11, 5, (0, 104, "LOG-0504"));

        foreach (var id in new uint[] { 101, 102, 103, 104 }) Achievement.m_allLogs.Add(id);
        Read(101, 104);
        AchievementManager.Current = new AchievementManager();
        AchievementManager.Current.m_allAchievements.Add(new AchievementTask());
        AchievementManager.Current.m_allAchievements.Add(Achievement);

        Page = new GameObject("rundown page").AddComponent<CM_PageRundown_New>();
        MainMenuGuiLayer.Current = new MainMenuGuiLayer { PageRundownNew = Page };
        Page.m_currentRundownData = rundown;
        var icon = Under<CM_ExpeditionIcon_New>(Page, "expedition icon", 0f);
        icon.DataBlock = Expedition;
        Page.m_expIconsAll.Add(icon);
        icon.m_statusText = Label(icon, "status", "NOT COMPLETED", 0f);
        icon.m_hostingFriendsCountText = Label(icon, "hosting", "", -30f);
        var marker = Under<CM_RundownTierMarker>(Page, "summary", 300f);
        Page.m_tierMarkerSectorSummary = marker;
        marker.m_header = Label(marker, "header", "RUNDOWN 1", 0f);
        marker.m_header.rectTransform.sizeDelta = new Vector2(400f, 40f);
        var window = Under<CM_ExpeditionWindow>(Page, "expedition window", 0f);
        window.gameObject.SetActive(false);
        Page.m_expeditionWindow = window;
        window.m_data = Expedition;
        var panel = Under<MonoBehaviour>(window, "panel", 0f);
        ((RectTransform)panel.transform).sizeDelta = new Vector2(600f, 40f);
        window.m_artifactHeatTitle = Label(panel, "heat title", "ARTIFACT HEAT", 0f);
        window.m_artifactHeatTitle.transform.localPosition = new Vector3(-200f, 0f, 0f);
        window.m_artifactHeatTitle.rectTransform.sizeDelta = new Vector2(200f, 30f);
        var selection = Under<CM_RundownSelection>(Page, "rundown button", -300f);
        selection.RundownKey = "Local_1";
        Page.m_rundownSelections.Add(selection);
        selection.m_rundownText = Label(selection, "rundown", "RUNDOWN 1", 22f);
        selection.m_hostingFriendsCountText = Label(selection, "friends", "", 0f);
        var buttons = Under<MonoBehaviour>(Page, "buttons", -400f);
        Page.m_creditsButton = Button(buttons, "CREDITS", 0f);
        Page.m_aboutTheRundownButton = Button(buttons, "ABOUT", -68f);
        Page.m_discordButton = Button(buttons, "DISCORD", -136f);

        CM_PageMap.Current = new GameObject("map").AddComponent<CM_PageMap>();

        SteamUser.Me = new CSteamID(Me);
        SteamMatchmaking.Members[LobbyId] = new() { new CSteamID(Me), new CSteamID(Mate) };
        SteamMatchmaking.Data[(LobbyId, Mate, "LogTracker.read")] = "1:102,103";
        SteamFriends.Names[Mate] = "Mate";
        SNet.LobbyPlayers.Add(new SNet_Player { Lookup = Mate });
        SNet.Lobby = new SNet_Lobby_STEAM { Identifier = new SNet_LobbyIdentifier { ID = LobbyId } };
        GameStateManager.CurrentStateName = eGameStateName.Lobby;
    }

    public static void Layout(uint id, int aliasStart, params (int Zone, uint Log, string File)[] logs)
    {
        var layout = new LevelLayoutDataBlock { persistentID = id, ZoneAliasStart = aliasStart };
        foreach (var zone in logs.GroupBy(l => l.Zone))
        {
            var z = new ExpeditionZoneData { LocalIndex = (eLocalZoneIndex)zone.Key };
            var terminal = new TerminalPlacementData();
            foreach (var l in zone) terminal.LocalLogFiles.Add(new TerminalLogFileData { FileName = l.File, FileContent = { Id = l.Log } });
            z.TerminalPlacements.Add(terminal);
            layout.Zones.Add(z);
        }
        GameDataBlockBase<LevelLayoutDataBlock>.AddBlock(layout);
    }

    static T Under<T>(Component parent, string name, float y) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(0f, y, 0f);
        return go.AddComponent<T>();
    }

    static TextMeshPro Label(Component parent, string name, string text, float y)
    {
        var label = Under<TextMeshPro>(parent, name, y);
        label.text = text;
        return label;
    }

    static CM_Item Button(Component parent, string label, float y)
    {
        var button = Under<CM_Item>(parent, label, y);
        Label(button, "label", label, 0f);
        button.m_onBtnPress.AddListener(() => Console.WriteLine($"(the game opens {label})"));
        return button;
    }

    /// The loader: the [BepInPlugin] class of LogTracker.dll, made and loaded, with its own settings folder.
    public void Load()
    {
        Paths.ConfigPath = _config;
        var type = typeof(LogTracker.Plugin).Assembly.GetTypes().Single(t => t.GetCustomAttribute<BepInPlugin>() != null);
        ((BasePlugin)Activator.CreateInstance(type)).Load();
    }

    /// Frames of a quarter second each, for so many seconds.
    public static void Run(float seconds)
    {
        for (float t = 0f; t < seconds; t += 0.25f) PlayerLoop.Frame(0.25f);
    }

    /// The game marks logs read.
    public void Read(params uint[] ids)
    {
        foreach (var id in ids) Achievement.m_readLogsOnStart.Add(id);
    }

    /// Into the level: the menu goes, the level's three terminals start up while it is made, and then
    /// the game is in it.
    public void EnterLevel()
    {
        Page.gameObject.SetActive(false);
        Terminal("TERMINAL_301", 11, (101, "LOG-1101"), (102, "LOG-1102"));
        Terminal("TERMINAL_302", 12, (103, "LOG-1203"));
        Terminal("TERMINAL_303", 5, (104, "LOG-0504"));
        Run(0.25f);
        GameStateManager.CurrentStateName = eGameStateName.InLevel;
        Run(0.5f);
    }

    public LG_ComputerTerminal Terminal(string name, int zone, params (uint Id, string File)[] logs)
    {
        var go = new GameObject(name);
        var t = go.AddComponent<LG_ComputerTerminal>();
        t.PublicName = name;
        t.SpawnNode = new AIG_CourseNode { m_zone = new LG_Zone { NavInfo = new LG_NavInfo { PrefixLong = "ZONE", Number = zone } } };
        t.m_mapLookatRevealer = go.AddComponent<LG_MapLookatRevealer>();
        t.m_command = go.AddComponent<LG_ComputerTerminalCommandInterpreter>();
        t.m_command.m_terminal = t;
        foreach (var (id, file) in logs) t.m_localLogs[file] = new TerminalLogFileData { FileName = file, FileContent = { Id = id } };
        t.m_command.AddInitialTerminalOutput();
        Terminals.Add(t);
        return t;
    }

    /// Back to the rundown menu: the level and its terminals are gone.
    public void LeaveLevel()
    {
        GameStateManager.CurrentStateName = eGameStateName.Lobby;
        foreach (var t in Terminals) UnityEngine.Object.Destroy(t.gameObject);
        Terminals.Clear();
        Page.gameObject.SetActive(true);
        Run(0.5f);
    }

    /// The READ LOGS button the plug-in put on the rundown page.
    public CM_Item ReadLogsButton => Page.GetComponentsInChildren<CM_Item>(false).Single(b => b.name == "LogTracker read logs");

    /// The player types LOGS on a terminal: its screen a frame later.
    public static string TypeLogs(LG_ComputerTerminal t)
    {
        t.m_command.ListLogs();
        Run(0.25f);
        return Screen(t);
    }

    /// A text line of the plug-in's, found by name under a part; null while hidden.
    public static TextMeshPro Line(Component part, string name)
        => part.GetComponentsInChildren<TextMeshPro>(false).FirstOrDefault(t => t.gameObject.name == name);

    /// What that line shows; null while hidden.
    public static string Shown(Component part, string name) => Line(part, name)?.text;

    public static string Screen(LG_ComputerTerminal t) => string.Join("\n", t.m_command.m_screenBuffer);
}
