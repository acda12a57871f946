using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// Global game statistics.
	/// </summary>
	[Serializable, XmlRoot("GlobalStatistics")]
	public class GlobalStats
	{
		#region Variables

		/// <summary>
		/// All players.
		/// </summary>
		[XmlArray("Players"), XmlArrayItem("Player")]
		public PlayerInfo[] players;

		[XmlArray("Achievements"), XmlArrayItem("Achievement")]
		public List<AchievementInfo> achInfos;
		/// <summary>
		/// The last player.
		/// </summary>
		[XmlElement("CurrentPlayer")]
		public PlayerInfo lastPlayer;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Game.GlobalStats"/> class.
		/// </summary>
		public GlobalStats()
		{
			players = new PlayerInfo[0];
			lastPlayer = null;
			achInfos = new List<AchievementInfo>();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Adds the player.
		/// </summary>
		/// <param name="player">Player.</param>
		public void AddPlayer(PlayerInfo player)
		{
			// Players is replaced by a new array on every add or remove, so code holding the old
			// array keeps a stale snapshot.
			lock (players)
			{
				// Duplicates are not checked here; callers use PlayerExists first.
				var lst = new List<PlayerInfo>(players);
				lst.Add(player);
				players = lst.ToArray();
			}
		}

		/// <summary>
		/// Removes the player.
		/// </summary>
		/// <param name="player">Player.</param>
		public void RemovePlayer(PlayerInfo player)
		{
			// Locks the array object that is about to be replaced, so two threads can end up
			// holding different locks.
			lock (players)
			{
				// если удаляемый профиль - последний, то удаляем и из
				// соответствующего поля структуры.
				if (!PlayerInfo.IsNullOrEmpty(lastPlayer) && lastPlayer.name == player.name)
				{
					lastPlayer = null;
				}

				// удаляем профиль из общего списка.
				var lst = new List<PlayerInfo>(players);
				// Matching is by name only, and only the first entry with that name is removed.
				for (int i = 0; i < players.Length; ++i)
				{
					if (players[i].name == player.name)
					{
						lst.RemoveAt(i);
						break;
					}
				}
				players = lst.ToArray();
			}
		}

		/// <summary>
		/// Checks whether last player exists.
		/// </summary>
		/// <returns><c>true</c>, if last player exists, <c>false</c> otherwise.</returns>
		public bool LastPlayerExists()
		{
			// Drops a lastPlayer whose name is no longer in the players list, e.g. a stale
			// CurrentPlayer left in the file.
			if (PlayerInfo.IsNullOrEmpty(lastPlayer))
			{
				return false;
			}

			lock (players)
			{
				bool exists = false;

				foreach (var player in players)
				{
					if (player.name == lastPlayer.name)
					{
						exists = true;
						break;
					}
				}

				if (!exists)
				{
					lastPlayer = null;
				}

				return lastPlayer != null;
			}
		}

		/// <summary>
		/// Checks whether the player given exists.
		/// </summary>
		/// <returns><c>true</c>, if exists, <c>false</c> otherwise.</returns>
		/// <param name="player">Player.</param>
		public bool PlayerExists(PlayerInfo player)
		{
			lock (players)
			{
				bool exists = false;
				
				foreach (PlayerInfo currentPlayer in players)
				{
					if (currentPlayer.name == player.name)
					{
						exists = true;
						break;
					}
				}

				return exists;
			}
		}

		/// <summary>
		/// Checks whether the player with name given exists.
		/// </summary>
		/// <returns><c>true</c>, if player exists, <c>false</c> otherwise.</returns>
		/// <param name="player">Player.</param>
		public bool PlayerExists(string player)
		{
			lock (players)
			{
				bool exists = false;
				
				foreach (PlayerInfo info in players)
				{
					if (info.name == player)
					{
						exists = true;
						break;
					}
				}

				return exists;
			}
		}

		/// <summary>
		/// Gets the player info.
		/// </summary>
		/// <returns>The player info.</returns>
		/// <param name="player">Player or alias.</param>
		public PlayerInfo GetPlayerInfo(string player)
		{
			PlayerInfo pInfo = null;
			
			lock (players)
			{
				foreach (PlayerInfo info in players)
				{
					if (info.name == player)
					{
						pInfo = info;
						break;
					}
				}
			}

			return pInfo;
		}
		
		public void AddAchievement(string achID)
		{
			// Achievements are unique by ID; a repeat call keeps the existing entry unchanged.
			foreach (var info in achInfos)
			{
				if (info.achID == achID)
				{
					return;
				}
			}

			Debug.Log("Add achievement: " + achID);
			achInfos.Add(new AchievementInfo(achID));
		}
		
		/// <summary>
		/// Unlike the one-argument overload, an existing entry gets its arg0 overwritten.
		/// </summary>
		public void AddAchievement(string achID, string arg0)
		{
			foreach (var info in achInfos)
			{
				if (info.achID == achID)
				{
					info.arg0 = arg0;
					return;
				}
			}
			
			achInfos.Add(new AchievementInfo(achID, arg0));
		}
		
		/// <summary>
		/// Only updates an existing entry; an unknown ID is ignored and nothing is added.
		/// </summary>
		public void SetAchievement(string achID, string arg0)
		{
			foreach (var info in achInfos)
			{
				if (info.achID == achID)
				{
					info.arg0 = arg0;
					return;
				}
			}
		}

		#endregion
	}
}
