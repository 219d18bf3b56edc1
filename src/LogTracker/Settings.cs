using System;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace LogTracker;

/// <summary>
/// The player's settings, in LogTracker.cfg: what is shown where, and the colour of the markers.
/// The file is read again when it changes while the game runs.
/// </summary>
internal static class Settings
{
    /// A setting that is on or off: the entry's value at the time it is read.
    internal sealed class Toggle
    {
        private readonly ConfigEntry<bool> _entry;
        public Toggle(ConfigEntry<bool> entry) => _entry = entry;
        public bool On => _entry.Value;
    }

    private const string DefaultColour = "#E8963C";

    public static Toggle StartScreens { get; private set; }
    public static Toggle UnderLogs { get; private set; }
    public static Toggle Counts { get; private set; }
    public static Toggle LevelsDone { get; private set; }
    public static Toggle OnMap { get; private set; }
    public static Toggle OthersNeed { get; private set; }

    public static Color MarkerColour { get; private set; }

    private static ConfigFile _file;
    private static ConfigEntry<string> _colour;
    private static DateTime _written;
    private static float _next;

    public static void Init(ConfigFile file)
    {
        _file = file;
        StartScreens = Bind("Terminals", "StartScreens", "A line on each terminal's start screen: the logs still needed in the level, and at that terminal");
        UnderLogs = Bind("Terminals", "UnderLogs", "Under the list of the LOGS command: the logs still needed in the level, with their terminals and zones");
        Counts = Bind("Menu", "Counts", "The logs read and all the logs, on the rundown menu");
        LevelsDone = Bind("Menu", "LevelsDone", "The count on an expedition whose logs are all read too");
        OnMap = Bind("Map", "OnMap", "The icons on the map of the terminals holding a log still needed, in the marker colour");
        OthersNeed = Bind("Lobby", "OthersNeed", "Share the logs you have read with your lobby, and count as needed the logs anyone in it still needs");
        _colour = file.Bind("Map", "MarkerColour", DefaultColour, "The colour of the markers, as an HTML colour such as " + DefaultColour);
        Colour();
        _written = File.GetLastWriteTimeUtc(file.ConfigFilePath);
    }

    private static Toggle Bind(string section, string key, string description)
        => new(_file.Bind(section, key, true, description));

    /// Every setting with its value, in one line.
    public static string Summary
        => $"StartScreens {StartScreens.On}, UnderLogs {UnderLogs.On}, Counts {Counts.On}, LevelsDone {LevelsDone.On}, "
         + $"OnMap {OnMap.On}, OthersNeed {OthersNeed.On}, MarkerColour {_colour.Value}";

    public static void Update()
    {
        // At most one look every 2 seconds, on unscaled time, as Logs and Lobby look.
        if (Time.unscaledTime < _next) return;
        _next = Time.unscaledTime + 2f;

        var written = File.GetLastWriteTimeUtc(_file.ConfigFilePath);
        if (written == _written) return;
        _written = written;

        _file.Reload();
        Colour();
        Plugin.L.LogInfo($"settings: LogTracker.cfg read again: {Summary}");
    }

    // A colour that doesn't parse keeps the default.
    private static void Colour()
    {
        if (!ColorUtility.TryParseHtmlString(_colour.Value, out var colour))
        {
            Plugin.L.LogWarning($"settings: MarkerColour \"{_colour.Value}\" is not an HTML colour; {DefaultColour} is used");
            ColorUtility.TryParseHtmlString(DefaultColour, out colour);
        }
        MarkerColour = colour;
    }
}
