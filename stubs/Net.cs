// Stand-in for the game's lobby (SNetwork) and Steamworks: the lobby, its players, and the member
// data Steam keeps per lobby, member and key.
using Il2CppInterop.Runtime.InteropTypes;
using Steamworks;

namespace SNetwork
{
    public static class SNet
    {
        public static bool IsInLobby => Lobby != null;
        public static SNet_Lobby Lobby { get; set; }
        public static Il2CppSystem.Collections.Generic.List<SNet_Player> LobbyPlayers { get; } = new();
    }

    public class SNet_Lobby : Il2CppObjectBase { public SNet_LobbyIdentifier Identifier; }
    public class SNet_Lobby_STEAM : SNet_Lobby { }
    public class SNet_LobbyIdentifier : Il2CppObjectBase { public ulong ID; }

    public class SNet_Player : Il2CppObjectBase
    {
        public ulong Lookup;
        public string NickName;
    }
}

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) => m_SteamID = id;
    }

    public static class SteamUser
    {
        /// Set by the host: who plays.
        public static CSteamID Me;
        public static CSteamID GetSteamID() => Me;
    }

    public static class SteamFriends
    {
        public static readonly System.Collections.Generic.Dictionary<ulong, string> Names = new();
        public static string GetFriendPersonaName(CSteamID friend) => Names.TryGetValue(friend.m_SteamID, out var name) ? name : "";
    }

    public static class SteamMatchmaking
    {
        /// Who is in each lobby, and what each member has set there, by key.
        public static readonly System.Collections.Generic.Dictionary<ulong, System.Collections.Generic.List<CSteamID>> Members = new();
        public static readonly System.Collections.Generic.Dictionary<(ulong Lobby, ulong Member, string Key), string> Data = new();

        public static int GetNumLobbyMembers(CSteamID lobby) => Members.TryGetValue(lobby.m_SteamID, out var m) ? m.Count : 0;
        public static CSteamID GetLobbyMemberByIndex(CSteamID lobby, int i) => Members[lobby.m_SteamID][i];
        public static string GetLobbyMemberData(CSteamID lobby, CSteamID member, string key)
            => Data.TryGetValue((lobby.m_SteamID, member.m_SteamID, key), out var value) ? value : "";
        /// Your own data: others in the lobby read it.
        public static void SetLobbyMemberData(CSteamID lobby, string key, string value) => Data[(lobby.m_SteamID, SteamUser.Me.m_SteamID, key)] = value;
    }
}
