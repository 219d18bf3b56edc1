// The start's world, loaded by the loader as the program does, with what the plug-in logs.
using System;
using System.IO;

sealed class Play
{
    public readonly World World;
    public readonly string Folder = Directory.CreateTempSubdirectory("LogTracker").FullName;
    readonly StringWriter _log = new();

    public Play() => World = new World(Folder);

    public string Cfg => Path.Combine(Folder, "LogTracker.cfg");
    public string Log => _log.ToString();

    /// Loaded, and the first three seconds of frames.
    public Play Start()
    {
        Console.SetOut(_log);
        World.Load();
        World.Run(3f);
        return this;
    }

    /// The player edits LogTracker.cfg while the game runs.
    public void Edit(string from, string to)
    {
        // a moment later than the last write, as a player's edit is
        System.Threading.Thread.Sleep(20);
        File.WriteAllText(Cfg, File.ReadAllText(Cfg).Replace(from, to));
        World.Run(2.5f);
    }
}
