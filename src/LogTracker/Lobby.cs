using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using SNetwork;

namespace LogTracker;

/// <summary>
/// What your lobby mates have read: the read lot, as a CSV string of the log ids, on your own member
/// data in the lobby.
/// </summary>
internal static class Lobby
{
    /// <summary>
    /// Goes up on every change to Others, so readers can tell when to redraw.
    /// </summary>
    public static int Version { get; private set; }
    public static bool Sharing => Others.Exists(m => m.Read != null);    // any that owns up to a read lot

    const string Key = "LogTracker.read";

    public sealed class Member
    {
        public ulong Id;
        public string Name = "?";
        public HashSet<uint> Read;
        public string Raw = "";
    }
    public static readonly List<Member> Others = new();

    static ulong _sharedIn;    // the lobby it is sharing in, and the read lot in it now
    static string _shared;
    static float _next;

    public static void Update()
    {
        // At most one look every 2 seconds, on unscaled time so a paused or slowed game still
        // updates.
        if (Time.unscaledTime < _next) return;
        _next = Time.unscaledTime + 2f;

        try { Look(); }
        catch (System.Exception ex) { if (_errors++ < 3) Plugin.L.LogWarning($"lobby: {ex.Message}"); }
    }

    static int _errors;

    static void Look()
    {
        var lobby = SteamLobby();

        if (!Settings.OthersNeed.On || lobby == 0 || !Logs.Known || Logs.Total == 0)
        {
            // Own data is cleared only in the lobby it was shared in; a lobby already left has
            // nothing to clear.
            if (_sharedIn != 0 && _sharedIn == lobby)
            {
                SteamMatchmaking.SetLobbyMemberData(new CSteamID(lobby), Key, "");
                Plugin.L.LogInfo("lobby: the logs read taken out of the lobby");
            }
            _sharedIn = 0; _shared = null;
            if (Others.Count > 0) { Others.Clear(); Version++; }
            return;
        }

        // Own read lot, onto your member data, only when it changed
        var lobbyId = new CSteamID(lobby);
        // The "1:" tag marks the format, and Parse reads nothing without it. Read ids 7 and 3 give
        // "1:3,7".
        var raw = "1:" + string.Join(",", Logs.ReadSorted());
        // Written only when the lobby or the lot changed, so Steam is not sent the same data every
        // 2 seconds.
        if (lobby != _sharedIn || raw != _shared)
        {
            SteamMatchmaking.SetLobbyMemberData(lobbyId, Key, raw);
            if (lobby != _sharedIn) Plugin.L.LogInfo($"lobby: the {Logs.ReadCount} logs read shared in the lobby");
            _sharedIn = lobby; _shared = raw;
        }

        var self = SteamUser.GetSteamID().m_SteamID;
        var members = new List<Member>();
        bool changed = false;

        for (int i = 0, n = SteamMatchmaking.GetNumLobbyMembers(lobbyId); i < n; i++)
        {
            var who = SteamMatchmaking.GetLobbyMemberByIndex(lobbyId, i);
            // Skips yourself and an empty id.
            if (who.m_SteamID == self || who.m_SteamID == 0) continue;

            var theirs = SteamMatchmaking.GetLobbyMemberData(lobbyId, who, Key) ?? "";
            var o = Others.Find(m => m.Id == who.m_SteamID);
            // A member is rebuilt only when their raw data changed, so an unchanged lot is not
            // parsed again.
            if (o == null || o.Raw != theirs) { o = new Member { Id = who.m_SteamID, Raw = theirs, Read = Parse(theirs) }; changed = true; }

            var name = NameOf(who);                  // friends load a step behind the lobby
            if (name != o.Name) { o.Name = name; changed = true; }

            members.Add(o);
        }

        // Member does not override Equals, so this compares the same objects in order. A member
        // joining, leaving or moving still counts as a change.
        if (!changed && members.SequenceEqual(Others)) return;

        Others.Clear();
        Others.AddRange(members);
        Version++;
        Plugin.L.LogInfo("lobby: " + (Others.Count == 0 ? "no one else"
            : string.Join(", ", Others.Select(o => o.Read == null ? $"{o.Name} shares nothing" : $"{o.Name} {o.Read.Count} of {Logs.Total} read"))));
    }

    /// The Steam lobby the game is in, or 0: checked with `TryCast`.
    static ulong SteamLobby()
    {
        if (!SNet.IsInLobby) return 0;
        var lobby = SNet.Lobby;
        if (lobby == null || lobby.TryCast<SNet_Lobby_STEAM>() == null) return 0;
        return lobby.Identifier?.ID ?? 0;
    }

    static HashSet<uint> Parse(string raw)
    {
        // Null means "shares nothing", unlike an empty set, which means "read none".
        if (string.IsNullOrEmpty(raw) || !raw.StartsWith("1:")) return null;

        var set = new HashSet<uint>();
        foreach (var part in raw.Substring(2).Split(','))
            if (uint.TryParse(part, out var id) && Logs.Counts(id)) set.Add(id);
        return set;
    }

    static string NameOf(CSteamID who)
    {
        string name = null;

        // the game's own player in the lobby: the nickname they chose there
        var players = SNet.LobbyPlayers;
        if (players != null)
            for (int i = 0; i < players.Count && name == null; i++)
                if (players[i] != null && players[i].Lookup == who.m_SteamID)
                    name = players[i].NickName;

        if (string.IsNullOrWhiteSpace(name)) name = SteamFriends.GetFriendPersonaName(who);
        name = (name ?? "").Replace("<", "").Replace(">", "").Trim();    // unity markup some names are full of
        return name.Length == 0 ? "?" : name;
    }
}
