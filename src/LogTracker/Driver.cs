using System;
using UnityEngine;

namespace LogTracker;

/// <summary>
/// The mod's logic runs here, each part on its own, so one part failing doesn't end the rest.
/// </summary>
public class Driver : MonoBehaviour
{
    /// <summary>
    /// Shared by all parts; after ten failures the rest are swallowed unlogged.
    /// </summary>
    static int _errors = 0;

    /// <summary>
    /// Il2CppInterop wraps the game's object through this constructor.
    /// </summary>
    public Driver(IntPtr ptr) : base(ptr) { }

    void Update()
    {
        // Settings, logs and lobby update before the parts that read them.
        Run("settings", Settings.Update);
        Run("logs", Logs.Update);
        Run("lobby", Lobby.Update);
        Run("menu", Menu.Update);
        Run("reader", Reader.Update);
        Run("level", Level.Update);
        Run("markers", Markers.Update);
        Run("map", MapMarks.Update);
    }

    // The first so-many failures are logged to get to the bottom of them
    static void Run(string part, Action update)
    {
        try { update(); }
        catch (Exception e)
        {
            if (_errors++ < 10) Plugin.L.LogError($"{part}: {e}");
        }
    }
}
