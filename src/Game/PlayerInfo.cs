using System;
using System.Xml.Serialization;

namespace Game
{
	/// <summary>
	/// A player profile as stored in GlobalStats (Players/Player and CurrentPlayer). The name also
	/// names the player's stats file.
	/// </summary>
	[Serializable, XmlRoot("Player")]
	public class PlayerInfo
	{
		[XmlAttribute("Name")]
		public string name;

		/// <summary>
		/// Parameterless constructor is required by XmlSerializer.
		/// </summary>
		public PlayerInfo()
		{
			name = string.Empty;
		}

		public PlayerInfo(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// True for no player or a player without a name.
		/// </summary>
		public static bool IsNullOrEmpty(PlayerInfo player)
		{
			return player == null || string.IsNullOrEmpty(player.name);
		}
	}
}
