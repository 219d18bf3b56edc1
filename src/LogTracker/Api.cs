using System.Linq;
using UnityEngine;

namespace LogTracker
{
	public static class Api
	{
		/// <summary>
		/// Whether a terminal marker of a map should be marked: its terminal holds a log still needed.
		/// </summary>
		public static bool OnMap(uint mapIcon)
		{
			// 0 is no marker. Nothing is marked until the level is scanned and the log list is
			// known and not empty.
			if (mapIcon == 0 || !Settings.OnMap.On || !Level.Scanned || !Logs.Known || Logs.Total == 0) return false;
			bool others = Settings.OthersNeed.On && Lobby.Sharing;
			// With sharing, a log anyone in the lobby needs counts; otherwise only yours.
			return Level.Terminals.Any(t => t.Files.Any(f => others ? Logs.Wanted(f.Item1) : Logs.Needed(f.Item1))
				&& t.Icon == mapIcon);
		}

		/// <summary>
		/// The colour of a marker on other mods' maps, a setting of the player.
		/// </summary>
		public static Color Colour => Settings.MarkerColour;
	}
}
