// The start: the loader loads LogTracker into a small world of the game, and a player goes from the
// rundown menu into a level. Prints what the plug-in puts on screen; its log lines print themselves.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CellMenu;
using LogTracker;
using Steamworks;
using UnityEngine;

// Drives the LogTracker plug-in through one scripted session and prints what each step puts on
// screen: the settings on load, the lobby data, the menu counts, the log reader, the mods tab,
// terminal start screens and the LOGS command, markers and map icons, live settings edits and
// leaving the level. Each step builds on the state the one before left, so the order matters. The
// level must be entered before terminals are revealed, and the reader must be opened before its
// keys are pressed. One World holds the game throughout, and the settings file cfg is read back
// and edited in place.
var config = Path.Combine(Path.GetTempPath(), "LogTracker-example");
// The folder is emptied first so each run starts with no LogTracker.cfg, which is what lets the
// older settings file below be taken over.
if (Directory.Exists(config)) Directory.Delete(config, true);
Directory.CreateDirectory(config);
// the player's settings of an older version, taken over on the first load
File.WriteAllText(Path.Combine(config, "GTFOLogTracker.cfg"), "[Menu]\nLevelsDone = false\n");
// The plug-in's own settings file does not exist until Load writes it, and Edit later changes it
// in place.
var cfg = Path.Combine(config, "LogTracker.cfg");

var world = new World(config);
Step("Load");
world.Load();
// The print shows LevelsDone = false carried over from the old file, next to the defaults of every
// other key.
Console.WriteLine(File.ReadAllText(cfg));

Step("Logs, Lobby: the game's achievement and the lobby, found over the first frames");
World.Run(3f);
Console.WriteLine($"your member data in the lobby: {SteamMatchmaking.GetLobbyMemberData(new CSteamID(World.LobbyId), new CSteamID(World.Me), "LogTracker.read")}");

Step("Menu counts, with the expedition window open");
// The line beside the heat line is only shown with this window open; the other three lines do not
// need it.
world.Page.m_expeditionWindow.gameObject.SetActive(true);
World.Run(0.5f);
Console.WriteLine($"under the expedition icon: {World.Shown(world.Page, "LogTracker expedition")}");
Console.WriteLine($"rundown summary: {World.Shown(world.Page, "LogTracker rundown summary")}");
Console.WriteLine($"rundown button: {World.Shown(world.Page, "LogTracker rundown button")}");
Console.WriteLine($"beside the heat line: {World.Shown(world.Page, "LogTracker window")}");

Step("READ LOGS, Reader: a click, Right, Left, Escape");
var read = world.ReadLogsButton;
Console.WriteLine($"the button at {read.transform.localPosition}, above CREDITS at {world.Page.m_creditsButton.transform.localPosition}");
read.OnBtnPress();
World.Run(0.25f);
Console.WriteLine(World.Shown(world.Page, "LogTracker reader"));
// Right moves to the second read log, Left goes back to the first, and Escape closes the reader,
// so the last line prints (closed).
foreach (var key in new[] { KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.Escape })
{
    Input.Press(key);
    World.Run(0.25f);
    Console.WriteLine($"{key}: {World.Shown(world.Page, "LogTracker reader") ?? "(closed)"}");
}

Step("Mods tab: the settings' GAMEPAD MAPPING submenu made, then the game's texts updated");
// The mods tab is made when the game builds its GAMEPAD MAPPING submenu; the texts are updated
// afterwards to show that its label survives the game's relabelling.
world.SettingsPage.CreateKeyMappingSubMenu(World.GamepadText, eSettingsSubMenuId.Gamepad);
Localization.Text.UpdateAllTexts();
foreach (var item in world.SettingsPage.GetComponentsInChildren<CM_Item>(true))
    Console.WriteLine($"{item.name}: {item.GetComponentsInChildren<TMPro.TextMeshPro>(true)[0].text} in {item.GetComponentsInChildren<TMPro.TextMeshPro>(true)[0].color}");

Step("Level scan, Start screens: into the level");
world.EnterLevel();
Console.WriteLine(World.Screen(world.Terminals[0]));
Step("Start screens: TERMINAL_302 starts again");
world.Terminals[1].m_command.AddInitialTerminalOutput();
World.Run(0.25f);
Console.WriteLine(World.Screen(world.Terminals[1]));

Step("LOGS typed on TERMINAL_301");
// The buffer length before typing is used to skip that many lines, leaving only what the LOGS
// command added.
var before = world.Terminals[0].m_command.m_screenBuffer.Count;
Console.WriteLine(string.Join("\n", World.TypeLogs(world.Terminals[0]).Split('\n').Skip(before)));

void Marks()
{
    Console.WriteLine($"{GuiManager.NavMarkerLayer.Markers.Count} markers in the level");
    foreach (var m in GuiManager.NavMarkerLayer.Markers) Console.WriteLine($"marker on {m.TrackingObj.name}: {m.Title} in {m.Color}");
    foreach (var (id, icon) in CM_PageMap.Current.m_mapIcons) Console.WriteLine($"map icon {id} in {icon.color}, Api.OnMap {Api.OnMap(id)}");
}
Step("Markers, MapMarks, Api: TERMINAL_301 and 302 revealed on the map");
world.Terminals[0].m_mapLookatRevealer.Reveal();
world.Terminals[1].m_mapLookatRevealer.Reveal();
World.Run(0.5f);
Marks();
Console.WriteLine($"Api.Colour: {Api.Colour}");

Step("You read LOG-1203, which Mate has read too, and 303 is revealed");
// Log 103 is LOG-1203; once you have read it as well, no one needs it, so TERMINAL_302 loses its
// marker and its map icon loses the marker colour.
world.Read(103);
world.Terminals[2].m_mapLookatRevealer.Reveal();
World.Run(2.5f);
Marks();

Step("Settings: LogTracker.cfg edited while the game runs");
void Edit(string from, string to)
{
    Thread.Sleep(20);    // a moment later than the last write, as a player's edit is
    File.WriteAllText(cfg, File.ReadAllText(cfg).Replace(from, to));
    World.Run(2.5f);
}
// With OthersNeed off, your read logs are taken out of the lobby data and the start and LOGS lines
// stop naming who read what.
Edit("OthersNeed = true", "OthersNeed = false");
Edit("MarkerColour = #E8963C", "MarkerColour = #3CB4E8");
Marks();
// blueish is not an HTML colour, so a warning is logged and the marker colour goes back to the
// default #E8963C rather than staying at #3CB4E8.
Edit("MarkerColour = #3CB4E8", "MarkerColour = blueish");

Step("Out of the level, back on the rundown menu; then Counts switched off");
// Leaving the level takes every marker away, so Marks prints 0 markers.
world.LeaveLevel();
Marks();
Console.WriteLine($"under the expedition icon: {World.Shown(world.Page, "LogTracker expedition")}");
// With Counts off, the line under the expedition icon is removed, so the second print shows
// (nothing).
Edit("Counts = true", "Counts = false");
Console.WriteLine($"under the expedition icon: {World.Shown(world.Page, "LogTracker expedition") ?? "(nothing)"}");

static void Step(string what) => Console.WriteLine($"\n== {what}");
