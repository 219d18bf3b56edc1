/*
 * Starts the mod when BepInEx loads it: it keeps the plugin's log for the other parts, carries an
 * old settings file over once, sets up Settings, adds the Driver that updates each part every
 * frame, then applies the Harmony patches class by class.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

namespace LogTracker;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BasePlugin
{
    public const string Guid = "melravel.LogTracker";
    public const string Name = "LogTracker";
    public const string Version = "0.10.1";

    /// <summary>
    /// Set at the start of Load; before that it is null, so the other parts can only log after Load
    /// has run.
    /// </summary>
    internal static BepInEx.Logging.ManualLogSource L;

    public override void Load()
    {
        L = Log;

        // Settings are in LogTracker.cfg; an old GTFOLogTracker.cfg is taken over once.
        var path = System.IO.Path.Combine(Paths.ConfigPath, "LogTracker.cfg");
        var old = System.IO.Path.Combine(Paths.ConfigPath, "GTFOLogTracker.cfg");
        // Copies only when the new file is absent, so an existing LogTracker.cfg is never
        // overwritten; the old file stays where it is.
        if (!System.IO.File.Exists(path) && System.IO.File.Exists(old))
        {
            try
            {
                System.IO.File.Copy(old, path);
                L.LogInfo("settings: taken from GTFOLogTracker.cfg");
            }
            catch (Exception e) { L.LogError($"settings: GTFOLogTracker.cfg not taken over: {e.Message}"); }
        }
        Settings.Init(new BepInEx.Configuration.ConfigFile(path, true, new BepInEx.BepInPlugin(Guid, Name, Version)));

        // runs the mod's parts every frame
        AddComponent<Driver>();

        var harmony = new Harmony(Guid);
        foreach (var type in AccessTools.GetTypesFromAssembly(Assembly.GetExecutingAssembly()))
        {
            // Each patch class is patched in its own try, so one failing class leaves the others
            // applied.
            if (type.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0) continue;
            try { harmony.CreateClassProcessor(type).Patch(); }
            catch (Exception e) { L.LogError($"patch {type.FullName} failed: {e.Message}"); }
        }

        L.LogInfo($"{Name} {Version} loaded: {Settings.Summary}");
    }
}
