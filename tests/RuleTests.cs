// The rules the jobs rest on, related cases together, each run from Plugin.Load as well.
using System.IO;
using System.Linq;
using CellMenu;
using GameData;
using LogTracker;
using Steamworks;
using UnityEngine;
using Xunit;

public class RuleTests
{
    /// <summary>
    /// This is the lobby member key under which each player's read logs are shared.
    /// </summary>
    const string Key = "LogTracker.read";

    /// <summary>
    /// Clicks READ LOGS and returns what the reader shows, or null when it shows nothing.
    /// </summary>
    static string Clicked(Play p)
    {
        p.World.ReadLogsButton.OnBtnPress();
        World.Run(0.25f);
        return World.Shown(p.World.Page, "LogTracker reader");
    }

    [Fact]
    public void Start_line_goes_under_this_terminals_newest_welcome_once()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play().Start();
        var w = p.World;
        // no logs, so no count under its welcome: the line goes two lines under it, with a gap
        var bare = w.Terminal("TERMINAL_305", 14);
        w.EnterLevel();
        // The level still needs 4 logs but none of them are on TERMINAL_305, so its line drops the
        // ", N in this terminal" part.
        Assert.Equal("Welcome to TERMINAL_305\n\nThere are 4 achievement logs still needed in this level\n", World.Screen(bare));

        // an older welcome still queued: the newest is used
        var t302 = w.Terminals[2].m_command;
        t302.m_screenBuffer.Clear();
        t302.AddOutput("Welcome to TERMINAL_302", true);
        t302.AddInitialTerminalOutput();
        World.Run(0.25f);
        // Both welcomes stay on screen, and the log count and the needed line are placed only
        // after the newest one.
        Assert.Equal("Welcome to TERMINAL_302\n\nWelcome to TERMINAL_302\n\nThere is 1 log on this terminal\n"
            + "There are 4 achievement logs still needed in this level, 1 in this terminal\n", World.Screen(w.Terminals[2]));

        // Back in the level with one more log read: the old line is replaced; a queue with only
        // another terminal's welcome is left as it was.
        GameStateManager.CurrentStateName = eGameStateName.Lobby;
        // Setting the state to Lobby and then back to InLevel is how the test leaves the level and
        // enters it again.
        w.Read(102);
        World.Run(0.25f);
        bare.m_command.m_screenBuffer.Clear();
        bare.m_command.AddOutput("Welcome to TERMINAL_301", true);
        GameStateManager.CurrentStateName = eGameStateName.InLevel;
        World.Run(0.25f);
        Assert.Equal("Welcome to TERMINAL_301\n\nThere are 2 logs on this terminal\n"
            + "There are 3 achievement logs still needed in this level, 1 in this terminal\n", World.Screen(w.Terminals[1]));
        Assert.Equal("Welcome to TERMINAL_301\n", World.Screen(bare));
        // A terminal whose own welcome is not in its buffer gets no line, and the plug-in logs
        // this.
        Assert.Contains("start screen of TERMINAL_305: not found, no line", p.Log);
    }

    [Fact]
    public void Without_sharing_a_log_at_two_terminals_counts_once_and_unlisted_ones_say_so()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play();
        // With no lobby data, only your own needs count, which are 1102 and 1203.
        SteamMatchmaking.Data.Clear();
        p.Start();
        var twin = p.World.Terminal("TERMINAL_306", 12, (103, "LOG-1203"));
        // Marking LOG-1203 hidden on the twin makes it a log that terminal does not list yet.
        twin.m_hiddenLogs.Add("LOG-1203");
        p.World.EnterLevel();
        var screen = World.TypeLogs(twin);
        // LOG-1203 sits on two terminals but counts once, so the level needs 2, one of which is on
        // the twin.
        Assert.Contains("There are 2 achievement logs still needed in this level, 1 in this terminal", screen);
        // Without Mate's data the NEEDED BY column goes and the columns move to 0, 50 and 75
        // percent. The twin's hidden log comes first, marked as not listed yet.
        Assert.Contains("<pos=0%>LOG-1203 (not listed yet)</pos><pos=50%>TERMINAL_306 (HERE)</pos><pos=75%>ZONE_12</pos>\n"
            + "<pos=0%>LOG-1102</pos><pos=50%>TERMINAL_301</pos><pos=75%>ZONE_11</pos>\n"
            + "<pos=0%>LOG-1203</pos><pos=50%>TERMINAL_302</pos><pos=75%>ZONE_12</pos>\n", screen);
        Assert.Contains("TERMINAL_306 in ZONE 12: LOG-1203 not read, not listed yet", p.Log);
        // Every terminal holding a needed log gets a marker, so LOG-1203 is marked twice, once at
        // each terminal.
        Assert.Equal(new[] { "LOG-1203", "LOG-1102", "LOG-1203" }, GuiManager.NavMarkerLayer.Markers.Select(m => m.Title));
    }

    [Fact]
    public void Nothing_is_told_before_the_logs_are_known()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play();
        // With m_allLogs cleared before Start, the game does not yet know which logs count.
        p.World.Achievement.m_allLogs.Clear();
        p.Start();
        Assert.Null(World.Shown(p.World.Page, "LogTracker expedition"));
        // While the logs are unknown, the READ LOGS button is never made and your lobby data stays
        // empty.
        Assert.DoesNotContain(p.World.Page.GetComponentsInChildren<CM_Item>(true), b => b.name == "LogTracker read logs");
        Assert.Equal("", SteamMatchmaking.GetLobbyMemberData(new CSteamID(World.LobbyId), new CSteamID(World.Me), Key));
        p.World.EnterLevel();
        Assert.Equal("Welcome to TERMINAL_301\n\nThere are 2 logs on this terminal\n\nLOG-1101\nLOG-1102\n\n"
            + "Achievement logs: not known yet (the game hasn't logged in to its server)\n", World.TypeLogs(p.World.Terminals[0]));
        Assert.Empty(GuiManager.NavMarkerLayer.Markers);
    }

    [Fact]
    public void All_read_is_said_with_and_without_sharing_and_counted_only_with_LevelsDone()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play();
        // Reading 102 and 103 as well gives you all four logs, and Mate's data lists all four too.
        p.World.Read(102, 103);
        SteamMatchmaking.Data[(World.LobbyId, World.Mate, Key)] = "1:101,102,103,104";
        p.Start();
        // While LevelsDone is on, a fully read count is shown in grey, #8A9099, instead of the
        // marker colour.
        Assert.Equal("<color=#8A9099>LOGS 4/4</color>", World.Shown(p.World.Page, "LogTracker expedition"));
        p.Edit("LevelsDone = true", "LevelsDone = false");
        // With LevelsDone off, a fully read expedition shows no count at all, neither under its
        // icon nor on the rundown button.
        Assert.Null(World.Shown(p.World.Page, "LogTracker expedition"));
        Assert.Null(World.Shown(p.World.Page, "LogTracker rundown button"));

        p.World.EnterLevel();
        var t = p.World.Terminals[0];
        // When no one needs any log, the start line names everyone who has read them all, and no
        // markers are placed.
        Assert.EndsWith("All 4 achievement logs in this level are read by you, Mate\n", World.Screen(t));
        Assert.Empty(GuiManager.NavMarkerLayer.Markers);
        p.Edit("OthersNeed = true", "OthersNeed = false");
        // With OthersNeed off, the names are dropped from the line.
        Assert.EndsWith("All 4 achievement logs in this level are read\n\nAchievement logs read: 4 of 4\n", World.TypeLogs(t));
    }

    [Fact]
    public void Lobby_read_lists_need_their_tag_and_count_only_counted_logs()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play();
        // A list without the 1: tag is not read at all.
        SteamMatchmaking.Data[(World.LobbyId, World.Mate, Key)] = "101,102";
        p.Start();
        Assert.Contains("lobby: Mate shares nothing", p.Log);
        SteamMatchmaking.Data[(World.LobbyId, World.Mate, Key)] = "1:";
        World.Run(2f);
        // A tag with an empty list counts as nothing read; 999 is not an achievement log, so
        // "1:101,999" counts as 1.
        Assert.Contains("lobby: Mate 0 of 4 read", p.Log);
        SteamMatchmaking.Data[(World.LobbyId, World.Mate, Key)] = "1:101,999";
        World.Run(2f);
        Assert.Contains("lobby: Mate 1 of 4 read", p.Log);

        p.Edit("OthersNeed = true", "OthersNeed = false");
        // Turning OthersNeed off removes your own member data from the lobby.
        Assert.Equal("", SteamMatchmaking.GetLobbyMemberData(new CSteamID(World.LobbyId), new CSteamID(World.Me), Key));
        Assert.Contains("lobby: the logs read taken out of the lobby", p.Log);
    }

    [Fact]
    public void Logs_are_placed_by_zone_layer_and_dimension_and_counted_once()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play();
        var e = p.World.Expedition;
        World.Layout(10, 10, (1, 101, "LOG-1101"), (1, 102, "LOG-1102"), (2, 103, "LOG-1203"), (2, 105, "LOG-1205"));
        (e.ThirdLayerEnabled, e.ThirdLayout) = (true, 12);
        World.Layout(12, 1, (0, 106, "LOG-0106"), (0, 101, "LOG-0101"));
        World.Layout(13, 0, (0, 107, "LOG-2007"));
        // The alias prefix " lab " is shown trimmed and upper-cased as LAB.
        var lab = GameDataBlockBase<LevelLayoutDataBlock>.GetBlock(13).Zones[0];
        (lab.AliasOverride, lab.OverrideAliasPrefix, lab.AliasPrefixShortOverride) = (20, true, " lab ");
        var dimension = new DimensionDataBlock { persistentID = 1 };
        dimension.DimensionData.LevelLayoutData = 13;
        dimension.DimensionData.StaticAliasOverride = 5;
        dimension.DimensionData.StaticTerminalPlacements.Add(new TerminalPlacementData());
        dimension.DimensionData.StaticTerminalPlacements[0].LocalLogFiles.Add(new TerminalLogFileData { FileName = "LOG-0508", FileContent = { Id = 108 } });
        GameDataBlockBase<DimensionDataBlock>.AddBlock(dimension);
        e.DimensionDatas.Add(new ExpeditionDimensionData { DimensionData = 1, DimensionIndex = (eDimensionIndex)1 });
        foreach (var id in new uint[] { 105, 106, 107, 108 }) p.World.Achievement.m_allLogs.Add(id);
        SteamMatchmaking.Data.Clear();
        p.World.Page.m_expeditionWindow.gameObject.SetActive(true);
        p.Start();
        // There are 8 logs, the game's four plus 105 to 108, of which you have read 101 and 104.
        // Grouped by place, 1102 is in ZONE 11 and 1203 and 1205 in ZONE 12, shown as 12 x2; 106
        // is in the third layer as overload ZONE 1; 107 is in the dimension layout under alias LAB
        // 20; and 108 is at the dimension's static terminal under alias 5. LOG-0101 is id 101
        // again, already read, so it adds nothing.
        Assert.Equal("Logs: <color=yellow>2 / 8</color>   missing: ZONE 11, 12 x2, overload ZONE 1, dimension 1 LAB 20, dimension 1 ZONE 5",
            World.Shown(p.World.Page, "LogTracker window"));
    }

    [Fact]
    public void Reader_opens_at_the_last_expedition_and_closes_with_the_page()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play();
        p.World.Expedition.SecondaryLayerEnabled = false;
        var second = new ExpeditionInTierData { LevelLayoutData = 11 };
        second.Descriptive.Prefix = "R1A";
        GameDataBlockBase<RundownDataBlock>.GetBlock(1).TierA.Add(second);
        // The open expedition window points at the second expedition, R1A2, so the reader opens on
        // that expedition's log, the second of the two read.
        p.World.Page.m_expeditionWindow.m_data = second;
        p.World.Page.m_expeditionWindow.gameObject.SetActive(true);
        p.Start();
        Assert.StartsWith("R1A2  ZONE 5  LOG-0504   2 of 2", Clicked(p));
        // Hiding the page and showing it again closes the reader.
        p.World.Page.gameObject.SetActive(false);
        World.Run(0.25f);
        p.World.Page.gameObject.SetActive(true);
        World.Run(0.25f);
        Assert.Contains("reader: closed", p.Log);
        Assert.Null(World.Shown(p.World.Page, "LogTracker reader"));
    }

    [Fact]
    public void Reader_with_no_log_read_says_so()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play();
        // Clearing m_readLogsOnStart leaves you with no logs read at the start.
        p.World.Achievement.m_readLogsOnStart.Clear();
        p.Start();
        Assert.StartsWith("No logs read yet", Clicked(p));
        Assert.Contains("reader: opened, no logs read", p.Log);
    }

    [Fact]
    public void Old_settings_are_taken_over_only_while_there_are_none()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play();
        File.WriteAllText(Path.Combine(p.Folder, "GTFOLogTracker.cfg"), "[Menu]\nLevelsDone = false\n");
        // A LogTracker.cfg that already exists wins, so the old file is ignored: LevelsDone keeps
        // its default True and Counts stays false.
        File.WriteAllText(p.Cfg, "[Menu]\nCounts = false\n");
        p.Start();
        Assert.DoesNotContain("taken from", p.Log);
        Assert.Contains("loaded: StartScreens True, UnderLogs True, Counts False, LevelsDone True", p.Log);
    }
}
