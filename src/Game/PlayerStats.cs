using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// Player statistics.
	/// </summary>
	[Serializable, XmlRoot("PlayerStatistics")]
	public class PlayerStats
	{
		#region Variables

		/// <summary>
		/// Scenes has been finished in game by the player.
		/// </summary>
		[XmlElement("ScenesFinished")]
		public int finishedScenes;
		/// <summary>
		/// Scenes has been played in gae by the player.
		/// </summary>
		[XmlElement("LastScene")]
		public int lastPlayedScene;
		/// <summary>
		/// Good or evil?
		/// </summary>
		[XmlElement("CurrentMoral")]
		public ChosenSide chosenSide = ChosenSide.Neutral;
		[XmlElement("MinSessionTime")]
		public float minSessionTime;
		[XmlElement("MaxSessionTime")]
		public float maxSessionTime;
		[XmlElement("MinConsumedTime")]
		public float minConsumedTime;
		[XmlElement("MaxConsumedTime")]
		public float maxConsumedTime;
		/// <summary>
		/// Information about scenes.
		/// </summary>
		[XmlArray("ScenesStatistics"), XmlArrayItem("Scene")]
		public List<SceneStats> sceneStats;
		/// <summary>
		/// Information about helps.
		/// </summary>
		[XmlArray("HelpsStatistics"), XmlArrayItem("Help")]
		public List<HelpStats> helpStats;
		/// <summary>
		/// How many times the help has been used.
		/// </summary>
		[XmlElement("HelpUsedCount")]
		public int helpUsedCount;
		/// <summary>
		/// How many times the skip has been used.
		/// </summary>
		[XmlElement("SkipUsedCount")]
		public int skipUsedCount;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Game.PlayerStats"/> class.
		/// </summary>
		public PlayerStats()
		{
			finishedScenes = 0;
			lastPlayedScene = 0;
			chosenSide = ChosenSide.Neutral;
			minSessionTime = 0f;
			maxSessionTime = 0f;
			minConsumedTime = 0f;
			maxConsumedTime = 0f;
			sceneStats = new List<SceneStats>();
			helpStats = new List<HelpStats>();
			helpUsedCount = 0;
			skipUsedCount = 0;
		}

		/// <summary>
		/// Checks whether struct is null or standard.
		/// </summary>
		/// <returns><c>true</c>, if null or empty was ised, <c>false</c> otherwise.</returns>
		/// <param name="player">Player.</param>
		public static bool IsNullOrEmpty(PlayerStats player)
		{
			// Only null counts as empty; a default-constructed instance is not.
			return player == null;
		}

		/// <summary>
		/// Get-or-create: an unknown id adds a new entry to helpStats, so even a lookup changes
		/// what is saved.
		/// </summary>
		public HelpStats GetHelp(string id)
		{
			int count = helpStats.Count;
			for (int i = 0; i < count; ++i)
			{
				// Throws if a stored entry has a null id, as XML without the ID attribute yields.
				if (helpStats[i].id.Equals(id))
				{
					return helpStats[i];
				}
			}

			HelpStats hs = new HelpStats(id);
			helpStats.Add(hs);
			return hs;
		}
		
		/// <summary>
		/// Get-or-create keyed on both id and name; the same id under another name gets a separate
		/// entry.
		/// </summary>
		public SceneStats GetSceneStats(int id, string name)
		{
			int count = sceneStats.Count;
			for (int i = 0; i < count; ++i)
			{
				if (sceneStats[i].id == id && sceneStats[i].name.Equals(name))
				{
					return sceneStats[i];
				}
			}
			
			SceneStats ss = new SceneStats(id, name);
			sceneStats.Add(ss);
			return ss;
		}

		#endregion
	}
}
