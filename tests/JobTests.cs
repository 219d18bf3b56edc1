// One test a job, run from Plugin.Load through the frames of the stand-in.
using System.IO;
using System.Linq;
using CellMenu;
using LogTracker;
using Steamworks;
using UnityEngine;
using Xunit;

public class JobTests
{
    /// <summary>
    /// This is the row LOG-1102 gets on TERMINAL_301: the file name, the terminal with (HERE)
    /// because it is the one typed on, the zone, and YOU because only you have not read the log.
    /// The pos tags set the four columns at 0, 28, 50 and 68 percent.
    /// </summary>
    const string Needed1102 = "<pos=0%>LOG-1102</pos><pos=28%>TERMINAL_301 (HERE)</pos><pos=50%>ZONE_11</pos><pos=68%>YOU</pos>";

    [Fact]
    public void Load_takes_the_old_settings_over_and_says_so()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play();
        // The older file is written before Start, while no LogTracker.cfg exists yet; that is the
        // one case in which it is taken over.
        File.WriteAllText(Path.Combine(p.Folder, "GTFOLogTracker.cfg"), "[Menu]\nLevelsDone = false\n");
        p.Start();
        Assert.Contains("LevelsDone = false", File.ReadAllText(p.Cfg));
        // StartScreens = true shows that keys the old file lacks are written with their defaults.
        Assert.Contains("StartScreens = true", File.ReadAllText(p.Cfg));
        Assert.Contains("[Info   :LogTracker] settings: taken from GTFOLogTracker.cfg", p.Log);
        Assert.Contains("[Info   :LogTracker] LogTracker 0.10.1 loaded: StartScreens True, UnderLogs True, Counts True, LevelsDone False", p.Log);
    }

    [Fact]
    public void Settings_are_read_again_when_the_file_changes()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play().Start();
        Assert.NotNull(World.Shown(p.World.Page, "LogTracker expedition"));
        p.Edit("MarkerColour = #E8963C", "MarkerColour = #3CB4E8");
        // The colour is read back through Api, the value other mods see.
        Assert.Equal("#3CB4E8", Api.Colour.ToString());

        p.Edit("Counts = true", "Counts = false");
        p.Edit("StartScreens = true", "StartScreens = false");
        p.Edit("UnderLogs = true", "UnderLogs = false");
        // An invalid colour brings back the default #E8963C, not the last valid #3CB4E8, as the
        // assert below checks.
        p.Edit("MarkerColour = #3CB4E8", "MarkerColour = blue-ish");
        Assert.Contains("settings: LogTracker.cfg read again: StartScreens False, UnderLogs False, Counts False", p.Log);
        Assert.Contains("[Warning:LogTracker] settings: MarkerColour \"blue-ish\" is not an HTML colour", p.Log);
        Assert.Equal("#E8963C", Api.Colour.ToString());
        Assert.Null(World.Shown(p.World.Page, "LogTracker expedition"));

        p.World.EnterLevel();
        var t = p.World.Terminals[0];
        // With StartScreens and UnderLogs off, the welcome and the LOGS output are the game's
        // alone: there is no count line under the welcome and no list after the two logs.
        Assert.Equal("Welcome to TERMINAL_301\n\nThere are 2 logs on this terminal\n\nLOG-1101\nLOG-1102\n", World.TypeLogs(t));
    }

    [Fact]
    public void Logs_follow_the_game_achievement()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play().Start();
        // You start with 101 and 104 read, the ids in your lobby data "1:101,104", which gives 2
        // of 4; reading 102 makes it 3.
        Assert.Contains("logs: 2 of 4 read; by rundown: R1 2/4", p.Log);
        p.World.Read(102);
        World.Run(0.25f);
        // The newline checks that the line ends right after the count, with no by-rundown part
        // following it.
        Assert.Contains("logs: 3 of 4 read\n", p.Log);
    }

    [Fact]
    public void Level_scan_finds_the_terminals_and_their_logs()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play().Start();
        p.World.EnterLevel();
        // Each log is reported with its terminal and zone, so TERMINAL_301, which holds two logs,
        // appears twice.
        Assert.Contains("level: 3 terminals; TERMINAL_301 in ZONE 11: LOG-1101 read; TERMINAL_301 in ZONE 11: LOG-1102 not read; "
            + "TERMINAL_302 in ZONE 12: LOG-1203 not read; TERMINAL_303 in ZONE 5: LOG-0504 read", p.Log);
        Assert.Contains("start screens: the needed logs on 3 of 3 terminals", p.Log);
    }

    [Fact]
    public void Logs_command_lists_the_needed_logs_under_the_game_list()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play().Start();
        p.World.EnterLevel();
        var screen = World.TypeLogs(p.World.Terminals[0]);
        // NEEDED BY names whoever has not read the log: you read 1101 and 0504, and Mate read 1102
        // and 1203. All four logs are needed by someone, so all are listed, and the closing count
        // is yours, 2 of 4.
        Assert.Contains("LOG-1101\nLOG-1102\n\nListing achievement logs still needed in this level\n\n"
            + "<pos=0%>FILE NAME</pos><pos=28%>TERMINAL</pos><pos=50%>ZONE</pos><pos=68%>NEEDED BY</pos>\n\n"
            + "<pos=0%>LOG-1101</pos><pos=28%>TERMINAL_301 (HERE)</pos><pos=50%>ZONE_11</pos><pos=68%>MATE</pos>\n"
            + Needed1102 + "\n<pos=0%>LOG-1203</pos><pos=28%>TERMINAL_302</pos><pos=50%>ZONE_12</pos><pos=68%>YOU</pos>\n"
            + "<pos=0%>LOG-0504</pos><pos=28%>TERMINAL_303</pos><pos=50%>ZONE_5</pos><pos=68%>MATE</pos>\n\n"
            + "Achievement logs read: 2 of 4\n", screen);
    }

    [Fact]
    public void Start_screens_get_a_line_on_the_screen_and_in_the_queue()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play().Start();
        p.World.EnterLevel();
        // TERMINAL_301 holds 1101 and 1102, both still needed, hence 2 in this terminal. The level
        // total of 4 counts every log that you or Mate still need.
        Assert.Equal("Welcome to TERMINAL_301\n\nThere are 2 logs on this terminal\n"
            + "There are 4 achievement logs still needed in this level, 2 in this terminal\n", World.Screen(p.World.Terminals[0]));
        var t = p.World.Terminals[1];
        // Clearing the buffer first leaves the screen with only what AddInitialTerminalOutput and
        // the plug-in add.
        t.m_command.m_screenBuffer.Clear();
        t.m_command.AddInitialTerminalOutput();
        World.Run(0.25f);
        Assert.Equal("Welcome to TERMINAL_302\n\nThere is 1 log on this terminal\n"
            + "There are 4 achievement logs still needed in this level, 1 in this terminal\n", World.Screen(t));
    }

    [Fact]
    public void Lobby_shares_your_read_logs_and_reads_the_others()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play().Start();
        // Your member data is the tag 1: followed by the ids you have read, 101 and 104.
        Assert.Equal("1:101,104", SteamMatchmaking.GetLobbyMemberData(new CSteamID(World.LobbyId), new CSteamID(World.Me), "LogTracker.read"));
        Assert.Contains("lobby: Mate 2 of 4 read", p.Log);
        // Mate's data is changed in the lobby directly; after the frames that follow, Mate's count
        // goes from 2 to 3.
        SteamMatchmaking.Data[(World.LobbyId, World.Mate, "LogTracker.read")] = "1:101,102,103";
        World.Run(2f);
        Assert.Contains("lobby: Mate 3 of 4 read", p.Log);
    }

    [Fact]
    public void Menu_shows_the_counts()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play().Start();
        // The window line is only made while the expedition window is active.
        p.World.Page.m_expeditionWindow.gameObject.SetActive(true);
        World.Run(0.5f);
        var page = p.World.Page;
        // 2/4 is your own count, tinted in the default marker colour #E8963C.
        Assert.Equal("<color=#E8963C>LOGS 2/4</color>", World.Shown(page, "LogTracker expedition"));
        Assert.Equal("<color=#E8963C>LOGS 2/4</color>", World.Shown(page, "LogTracker rundown button"));
        Assert.Equal("LOGS <color=#E8963C>2/4</color> IN THIS RUNDOWN, <color=#E8963C>2/4</color> IN ALL", World.Shown(page, "LogTracker rundown summary"));
        // missing lists the zones of your two unread logs, 1102 in ZONE 11 and 1203 in ZONE 12,
        // and Mate's count follows at the end.
        Assert.Equal("Logs: <color=yellow>2 / 4</color>   missing: ZONE 11, 12   Mate <color=#E8963C>2/4</color>", World.Shown(page, "LogTracker window"));

        // A copy that is gone is made again, and fits its font as the first one did
        UnityEngine.Object.Destroy(World.Line(page, "LogTracker window").gameObject);
        World.Run(0.5f);
        var again = World.Line(page, "LogTracker window");
        Assert.True(again.enableAutoSizing && !again.enableWordWrapping);
    }

    [Fact]
    public void Read_logs_button_opens_the_reader()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play().Start();
        var button = p.World.ReadLogsButton;
        Assert.Equal(new Vector3(0f, 68f, 0f), button.transform.localPosition);
        Assert.Equal("READ LOGS", World.Shown(button, "label"));
        button.OnBtnPress();
        World.Run(0.25f);
        Assert.Contains("reader: opened at R1A1 LOG-1101, 2 logs read", p.Log);
        // The game's own log window must not open as well, so no line saying the game opens it may
        // be logged.
        Assert.DoesNotContain("(the game opens", p.Log);
    }

    [Fact]
    public void Reader_pages_through_the_read_logs()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play().Start();
        string Page(KeyCode key)
        {
            Input.Press(key);
            World.Run(0.25f);
            return World.Shown(p.World.Page, "LogTracker reader");
        }
        p.World.ReadLogsButton.OnBtnPress();
        World.Run(0.25f);
        Assert.Equal("R1A1  ZONE 11  LOG-1101   1 of 2   [Left] [Right] [Esc]\n\nDay 12. The lift is down again.", World.Shown(p.World.Page, "LogTracker reader"));
        // Read logs are paged in order, LOG-1101 and then LOG-0504, whose header names it as lying
        // in the secondary layer.
        Assert.Equal("R1A1  secondary ZONE 5  LOG-0504   2 of 2   [Left] [Right] [Esc]\n\nDay 15. Nobody came back.", Page(KeyCode.RightArrow));
        Assert.StartsWith("R1A1  ZONE 11  LOG-1101   1 of 2", Page(KeyCode.LeftArrow));
        // Escape closes the reader, and a key pressed after that opens nothing.
        Assert.Null(Page(KeyCode.Escape));
        Assert.Null(Page(KeyCode.RightArrow));
    }

    [Fact]
    public void Markers_stand_on_terminals_with_needed_logs()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play().Start();
        string Marks() => string.Join("; ", GuiManager.NavMarkerLayer.Markers.Select(m => $"{m.TrackingObj.name}: {m.Title} {m.Color}"));
        p.World.EnterLevel();
        // There is one marker per terminal, titled with its needed logs and tinted in the marker
        // colour.
        Assert.Equal("TERMINAL_301: LOG-1101, LOG-1102 #E8963C; TERMINAL_302: LOG-1203 #E8963C; TERMINAL_303: LOG-0504 #E8963C", Marks());
        p.World.Read(103);
        World.Run(0.25f);
        // Reading 103 leaves LOG-1203 needed by no one, so TERMINAL_302 loses its marker.
        Assert.Equal("TERMINAL_301: LOG-1101, LOG-1102 #E8963C; TERMINAL_303: LOG-0504 #E8963C", Marks());
        p.World.LeaveLevel();
        // Leaving the level takes every marker away.
        Assert.Empty(GuiManager.NavMarkerLayer.Markers);
    }

    [Fact]
    public void Map_icons_of_terminals_with_needed_logs_take_the_marker_colour()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play().Start();
        p.World.EnterLevel();
        var revealers = p.World.Terminals.Select(t => t.m_mapLookatRevealer).ToList();
        string Icons() => string.Join(" ", CM_PageMap.Current.m_mapIcons.Select(i => $"{i.Key}:{i.Value.color}"));
        // Only revealed terminals have an icon; revealing TERMINAL_302 gives one icon, in the
        // marker colour.
        revealers[1].Reveal();
        World.Run(0.5f);
        Assert.Equal("1:#E8963C", Icons());
        revealers[2].Reveal();
        p.World.Read(103);
        World.Run(0.5f);
        // After 103 is read, the first icon turns back to white, while the one for TERMINAL_303,
        // whose LOG-0504 Mate still needs, keeps the colour.
        Assert.Equal("1:#FFFFFF 2:#E8963C", Icons());
        p.Edit("OnMap = true", "OnMap = false");
        // Turning OnMap off turns every icon back to white.
        Assert.Equal("1:#FFFFFF 2:#FFFFFF", Icons());
    }

    [Fact]
    public void Api_tells_other_maps_what_to_mark()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play().Start();
        p.World.EnterLevel();
        var revealer = p.World.Terminals[1].m_mapLookatRevealer;
        // OnMap is false until the terminal is revealed, and false again once its logs are no
        // longer needed.
        Assert.False(Api.OnMap(revealer.MapGUIObjID));
        revealer.Reveal();
        Assert.True(Api.OnMap(revealer.MapGUIObjID));
        p.World.Read(103);
        World.Run(0.25f);
        Assert.False(Api.OnMap(revealer.MapGUIObjID));
        Assert.Equal("#E8963C", Api.Colour.ToString());
    }

    [Fact]
    public void Mods_tab_is_made_after_the_gamepad_mapping_and_keeps_its_name()
    {
        if (Fresh.Ran(this)) return;
        var p = new Play().Start();
        var settings = p.World.SettingsPage;
        // A submenu of id 6 makes no tab, so the page still has a single settings window.
        settings.CreateKeyMappingSubMenu(World.GamepadText, (eSettingsSubMenuId)6);
        Assert.Single(settings.m_allSettingsWindows);
        settings.CreateKeyMappingSubMenu(World.GamepadText, eSettingsSubMenuId.Gamepad);
        settings.CreateKeyMappingSubMenu(World.GamepadText, eSettingsSubMenuId.Gamepad);
        Localization.Text.UpdateAllTexts();
        var tabs = settings.GetComponentsInChildren<CM_Item>(true).Where(i => i.name == "VelbeTecTab").ToList();
        // Asking for the gamepad submenu twice still leaves one pair, a tab button and a scroll
        // window, which are the two items counted here.
        Assert.Equal(2, tabs.Count);
        // UpdateAllTexts has already run, and both items still carry the mod's label.
        Assert.All(tabs, t => Assert.Equal("MELRAVEL'S MODS", World.Shown(t, "text")));
        var button = tabs.Single(t => t is not CM_ScrollWindow);
        Assert.Equal("#D21A36", button.GetComponentsInChildren<TMPro.TextMeshPro>(true)[0].color.ToString());
        Assert.Equal("#A8152B", button.GetComponent<SpriteRenderer>().color.ToString());
        // The hover text colour matches the resting text colour, while the background sprite is
        // the darker #A8152B.
        Assert.Equal("#D21A36", button.m_textColorOver[0].ToString());
    }
}
