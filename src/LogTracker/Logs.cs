using System.Collections.Generic;
using System.Linq;
using BepInEx.Core.Logging.Interpolation;
using GameData;
using UnityEngine;
using LevelGeneration;
using Il2CppInterop.Runtime;

namespace LogTracker;

/// <summary>
/// Which logs there are in all, which of them are read, and where the still standing ones are.
///
/// Read off the game's own achievement: Achievement_ReadAllLogs holds all of them.
/// </summary>
internal static class Logs
{
    public static int Version { get; private set; }

    /// Some lots have been read off the game: a success with an empty lot is no success.
    public static bool Known { get; private set; }

    public static int Total => Counted.Count;
    public static int ReadCount => ReadIds.Count;

    public static bool Counts(uint id) => Counted.Contains(id);
    public static bool IsRead(uint id) => ReadIds.Contains(id);
    public static bool Needed(uint id) => Counted.Contains(id) && !ReadIds.Contains(id);

    /// The read lot, in a stable order, for sharing it in the lobby.
    public static IEnumerable<uint> ReadSorted() => ReadIds.OrderBy(x => x);

    /// Who still needs it: you, and those in the lobby whose shared read lot is missing it.
    public static List<string> Needing(uint id)
    {
        var who = new List<string>();
        // A log that is not counted is needed by no one.
        if (!Counted.Contains(id)) return who;
        if (!ReadIds.Contains(id)) who.Add("you");
        if (Settings.OthersNeed.On)
            foreach (var o in Lobby.Others)
                if (o.Read != null && !o.Read.Contains(id)) who.Add(o.Name);
        return who;
    }

    /// You need it, or, to know what your mates do not, someone else does.
    public static bool Wanted(uint id) => Needed(id) || (Settings.OthersNeed.On
        && Counted.Contains(id) && Lobby.Others.Exists(m => m.Read != null && !m.Read.Contains(id)));

    public static void Update()
    {
        var achievement = Achievement();
        if (achievement == null) return;

        // The lot of all logs, once
        if (Counted.Count == 0)
        {
            var all = achievement.m_allLogs;
            if (all == null) return;
            for (int i = 0; i < all.Count; i++) Counted.Add(all[i]);
            if (Counted.Count == 0) return;
        }

        // Only when the read lot changed size
        var read = achievement.m_readLogsOnStart;
        // A change is seen only through the list's size; see _readSeen.
        if (read == null || read.Count == _readSeen) return;
        _readSeen = read.Count;

        ReadIds.Clear();
        for (int i = 0; i < read.Count; i++)
            if (Counted.Contains(read[i])) ReadIds.Add(read[i]);

        Version++;
        if (Known) Plugin.L.LogInfo($"logs: {ReadCount} of {Total} read");
        else { Known = true; Plugin.L.LogInfo($"logs: {ReadCount} of {Total} read; by rundown: {Rundowns()}"); }
    }

    static Achievement_ReadAllLogs Achievement()
    {
        // Once found, the achievement is kept for good; until then the search runs at most every 2
        // seconds.
        if (_achievement != null || Time.unscaledTime < _nextLook) return _achievement;
        _nextLook = Time.unscaledTime + 2f;

        var all = AchievementManager.Current != null ? AchievementManager.Current.m_allAchievements : null;
        if (all == null || all.Count == 0) return null;

        for (int i = 0; i < all.Count; i++)
        {
            var achievement = all[i]?.TryCast<Achievement_ReadAllLogs>();    // the game's own grader
            if (achievement != null)
            {
                _achievement = achievement;
                Plugin.L.LogInfo("logs: following the game's Achievement_ReadAllLogs");
                return achievement;
            }
        }
        // Warned once only, though the search keeps running.
        if (!_missingSaid) { _missingSaid = true; Plugin.L.LogWarning("logs: no Achievement_ReadAllLogs among the game's achievements: nothing to count"); }
        return null;
    }
    static Achievement_ReadAllLogs _achievement;
    static float _nextLook;
    static bool _missingSaid;

    static readonly List<Place> None = new();

    public static List<Place> In(ExpeditionInTierData e)
    {
        if (e == null || Counted.Count == 0) return None;    // nothing to count against: showing "0" for the lot of an empty lot reads as none read at all
        // Kept by the expedition's native pointer and never cleared.
        if (ByExpedition.TryGetValue(e.Pointer, out var list)) return list;

        list = new List<Place>();
        Layout(list, e.LevelLayoutData, "");
        // The layer word goes in front of the zone, as in "secondary ZONE 12".
        if (e.SecondaryLayerEnabled) Layout(list, e.SecondaryLayout, "secondary ");
        if (e.ThirdLayerEnabled) Layout(list, e.ThirdLayout, "overload ");

        var dimensions = e.DimensionDatas;    // the expedition's dimensions
        if (dimensions != null)
            for (int i = 0; i < dimensions.Count; i++)
            {
                var d = dimensions[i];
                if (d == null || !d.Enabled || !GameDataBlockBase<DimensionDataBlock>.HasBlock(d.DimensionData)) continue;
                var block = GameDataBlockBase<DimensionDataBlock>.GetBlock(d.DimensionData);
                var dim = block?.DimensionData;
                if (dim == null) continue;

                var prefix = $"dimension {(int)d.DimensionIndex}";
                Layout(list, dim.LevelLayoutData, prefix + " ");

                // terminals placed in the dimension itself
                var placements = dim.StaticTerminalPlacements;
                if (placements != null)
                {
                    // With an alias override of 5 in dimension 1 this gives "dimension 1 ZONE 5";
                    // without one, just "dimension 1".
                    var zone = dim.StaticAliasOverride >= 0 ? $"{prefix} ZONE {dim.StaticAliasOverride}" : prefix;
                    for (int j = 0; j < placements.Count; j++) Files(list, placements[j]?.LocalLogFiles, zone);
                }
            }

        return ByExpedition[e.Pointer] = list;
    }

    static void Layout(List<Place> list, uint id, string layer)
    {
        if (id == 0 || !GameDataBlockBase<LevelLayoutDataBlock>.HasBlock(id)) return;
        var lay = GameDataBlockBase<LevelLayoutDataBlock>.GetBlock(id);
        var zones = lay?.Zones;
        if (zones == null) return;

        for (int i = 0; i < zones.Count; i++)
        {
            var z = zones[i];
            if (z == null) continue;

            // AliasOverride wins when it is 0 or more; otherwise the start plus the local index.
            // Start 10 and index 2 give 12.
            var alias = z.AliasOverride >= 0 ? z.AliasOverride : lay.ZoneAliasStart + (int)z.LocalIndex;

            // a zone without a prefix of its own is a plain "ZONE"
            var prefix = !z.OverrideAliasPrefix ? "ZONE"
                       : !string.IsNullOrWhiteSpace(z.AliasPrefixOverride) ? z.AliasPrefixOverride.Trim().ToUpperInvariant()
                       : !string.IsNullOrWhiteSpace(z.AliasPrefixShortOverride) ? z.AliasPrefixShortOverride.Trim().ToUpperInvariant()
                       : "ZONE";

            var where = $"{layer}{prefix} {alias}";

            var placements = z.TerminalPlacements;
            if (placements != null)
                for (int j = 0; j < placements.Count; j++) Files(list, placements[j]?.LocalLogFiles, where);

            // specific terminal spawns
            var spawns = z.SpecificTerminalSpawnDatas;
            if (spawns != null)
                for (int j = 0; j < spawns.Count; j++) Files(list, spawns[j]?.LocalLogFiles, where);
        }
    }

    static void Files(List<Place> list, Il2CppSystem.Collections.Generic.List<TerminalLogFileData> files, string where)
    {
        if (files == null) return;

        for (int j = 0; j < files.Count; j++)
        {
            var lf = files[j];
            if (lf == null) continue;
            var id = lf.FileContent.Id;
            // Only logs the achievement counts are placed.
            if (!Counted.Contains(id)) continue;
            list.Add(new Place { Id = id, Where = where, File = (lf.FileName ?? "").Trim().ToUpperInvariant() });
        }
    }

    /// <summary>
    /// A log placed more than once counts once. Ids 5, 5, 8 with only 5 read give (1, 2). With no
    /// readBy this counts your own read lot; pass a member's Read to count theirs.
    /// </summary>
    public static (int Read, int Total) Count(List<Place> places, HashSet<uint> readBy = null)
    {
        // Without a set, counts against your own read lot.
        readBy ??= ReadIds;
        var seen = new HashSet<uint>();
        int read = 0;
        foreach (var p in places)
            if (seen.Add(p.Id) && readBy.Contains(p.Id)) read++;
        return (read, seen.Count);
    }

    /// Every expedition of a rundown, with the name the game writes it by: the prefix of its descriptive data, and its number inside the tier.
    public static List<(ExpeditionInTierData Exp, string Name)> Expeditions(uint rundownId)
    {
        var list = new List<(ExpeditionInTierData, string)>();
        var rd = GameDataBlockBase<RundownDataBlock>.HasBlock(rundownId) ? GameDataBlockBase<RundownDataBlock>.GetBlock(rundownId) : null;
        if (rd == null) return list;

        foreach (var tier in new[] { rd.TierA, rd.TierB, rd.TierC, rd.TierD, rd.TierE })
        {
            if (tier == null) continue;
            for (int i = 0; i < tier.Count; i++)
            {
                var e = tier[i];
                if (e == null || !e.Enabled) continue;
                var d = e.Descriptive;
                // The number is the position in the tier, counting disabled entries too: "R8A" at
                // index 0 gives "R8A1".
                list.Add((e, (d?.Prefix ?? "?") + (d != null && d.SkipExpNumberInName ? "" : (i + 1).ToString())));
            }
        }
        return list;
    }

    /// Every rundown the game loads.
    public static List<uint> RundownIds()
    {
        var list = new List<uint>();
        var setup = GameDataBlockBase<GameSetupDataBlock>.GetAllBlocks();
        // Only the first setup block is read.
        var ids = setup != null && setup.Length > 0 ? setup[0].RundownIdsToLoad : null;
        if (ids != null) for (int i = 0; i < ids.Count; i++) list.Add(ids[i]);
        return list;
    }

    /// (read, out of), for what lies in the expeditions made from a rundown BlockId.
    public static (int Read, int Total) InRundown(uint rundownId)
    {
        if (!ByRundown.TryGetValue(rundownId, out var ids))
        {
            // Nothing to count against yet: counts nothing, and is not kept.
            if (Counted.Count == 0 || !GameDataBlockBase<RundownDataBlock>.HasBlock(rundownId)) return (0, 0);

            // Only the ids are kept; the read count is taken fresh each call, so new reads show
            // without rebuilding.
            ids = Expeditions(rundownId).SelectMany(x => In(x.Exp)).Select(p => p.Id).Distinct().ToList();
            ByRundown[rundownId] = ids;
        }
        return (ids.Count(ReadIds.Contains), ids.Count);
    }

    /// Read out of all, by rundown, for the log.
    static string Rundowns()
    {
        var sb = new System.Text.StringBuilder();
        foreach (var id in RundownIds())
        {
            var (r, t) = InRundown(id);
            if (t == 0) continue;
            if (sb.Length > 0) sb.Append(", ");
            sb.Append($"{ShortName(id)} {r}/{t}");
        }
        return sb.Length > 0 ? sb.ToString() : "?";
    }

    /// The short name of a rundown, off the prefix of its first expedition without the tier letters (R8A gives R8); else its block name.
    public static string ShortName(uint rundownId)
    {
        var rd = GameDataBlockBase<RundownDataBlock>.HasBlock(rundownId) ? GameDataBlockBase<RundownDataBlock>.GetBlock(rundownId) : null;
        if (rd == null) return rundownId.ToString();

        var p = rd.TierA != null && rd.TierA.Count > 0 ? rd.TierA[0]?.Descriptive?.Prefix : null;
        if (p == null) return rd.name;

        var i = p.Length;
        while (i > 1 && char.IsLetter(p[i - 1])) i--;
        return i > 1 && p.StartsWith("R") ? p.Substring(0, i) : rd.name;
    }

    internal sealed class Place
    {
        public uint Id;
        public string Where;    // "ZONE 11", "secondary ZONE 12"
        public string File;
    }

    static readonly HashSet<uint> Counted = new();    // those to count: all logs of the game's achievement
    static readonly HashSet<uint> ReadIds = new();    // which of them are read: the game's own list
    static readonly Dictionary<nint, List<Place>> ByExpedition = new();
    static readonly Dictionary<uint, List<uint>> ByRundown = new();
    static int _readSeen = -1;    // the size of the read lot going in: it only ever grows, so its size says whether anything changed
}
