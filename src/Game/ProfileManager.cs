using UnityEngine;
using System;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UsefulBase.SerializationBase;
using UsefulBase;

namespace Game
{
	/// <summary>
	/// Profile manager.
	/// </summary>
	public class ProfileManager : MonoBehaviour
	{
		#region Variables

		private const string DIRPATH_CONFIG = "Config";
		private const string FILEPATH_CONFIG = "Config/Config.xml";
		private const string DIRPATH_STATS = "Stats";
		private const string FILEPATH_GLOBAL_STATS_XML = "Stats/GlobalStats.xml";
		private const string FILEPATH_GLOBAL_STATS_DAT = "Stats/GlobalStats.dat";
		private const string DIRPATH_PLAYERS = "Stats/Players";
		private const char DIRECTORY_SEPARATOR = '/';
		private const string PLAYER_STATS_FILENAME_POSTFIX = "_Stats";
		private const string PLAYER_STATS_EXT_XML = "xml";
		private const string PLAYER_STATS_EXT_DAT = "dat";

		/// <summary>
		/// LoadPlayerStats gives a new profile with this name 1000 finished scenes.
		/// </summary>
		public string developerProfileName = "_su_root";
		
		/// <summary>
		/// Instance of the profile manager.
		/// </summary>
		private static ProfileManager _instance;

		/// <summary>
		/// Game configuration.
		/// </summary>
		private GameConfig _gameConfig;
		/// <summary>
		/// Global statistics.
		/// </summary>
		private GlobalStats _globalStats;
		/// <summary>
		/// Current player stats.
		/// </summary>
		private PlayerStats _playerStats;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>The instance.</value>
		public static ProfileManager instance
		{
			get
			{
				return _instance;
			}
			private set
			{
				_instance = value;
			}
		}

		/// <summary>
		/// Gets the player stats.
		/// </summary>
		/// <value>The player stats.</value>
		public static PlayerStats playerStats
		{
			get
			{
				return instance._playerStats;
			}
		}

		#endregion

		#region Path methods and properies

		/// <summary>
		/// Makes the path.
		/// </summary>
		/// <returns>The path.</returns>
		/// <param name="orderedParts">Parts.</param>
		private static string MakePath(params string[] orderedParts)
		{
			// Null or no parts gives an empty path rather than throwing.
			if (orderedParts == null || orderedParts.Length == 0)
			{
				return string.Empty;
			}

			string path = orderedParts[0];
			for (int i = 1; i < orderedParts.Length; ++i)
			{
				// Always joins with '/', which System.IO accepts on every platform Unity targets.
				path = path + DIRECTORY_SEPARATOR + orderedParts[i];
			}

			return path;
		}

		/// <summary>
		/// Gets the player stats file path.
		/// </summary>
		/// <returns>The player stats file path.</returns>
		/// <param name="player">Player.</param>
		private static string GetPlayerStatsFilePath(string player, string ext)
		{
			return MakePath(DIRPATH_PLAYERS, player + PLAYER_STATS_FILENAME_POSTFIX + "." + ext);
		}

		/// <summary>
		/// Gets the root to save profiles.
		/// </summary>
		/// <value>The path.</value>
		private static string rootPath
		{
			get
			{
				return Application.persistentDataPath;
			}
		}
		
		/// <summary>
		/// Checks and create profile's folder structure.
		/// </summary>
		private static void CheckAndCreateFolderStructure()
		{
			// Each relative path is split into folders and created one level at a time under
			// persistentDataPath.
			CreatePath(rootPath, DIRPATH_STATS.Split(DIRECTORY_SEPARATOR));
			CreatePath(rootPath, DIRPATH_PLAYERS.Split(DIRECTORY_SEPARATOR));
			CreatePath(rootPath, DIRPATH_CONFIG.Split(DIRECTORY_SEPARATOR));
		}
		
		
		/// <summary>
		/// Creates the profile folder.
		/// </summary>
		private static void CreatePath(string root, string[] sub)
		{
			CreatePath(root, new List<string>(sub));
		}

		/// <summary>
		/// Creates the path inside folder.
		/// </summary>
		/// <param name="root">Root.</param>
		/// <param name="sub">Sub.</param>
		private static void CreatePath(string root, List<string> sub)
		{
			if (sub == null || sub.Count == 0)
			{
				return;
			}
			
			DirectoryInfo rootInfo = new DirectoryInfo(root);
			string path = root + "/" + sub[0];
			// A part with an extension is treated as a file and created empty; anything else is a
			// folder to create and descend into.
			if (string.IsNullOrEmpty(Path.GetExtension(sub[0])))
			{
				if (!Directory.Exists(path))
				{
					rootInfo.CreateSubdirectory(sub[0]);
				}
				// Consumes the caller's list while recursing, so the list is empty afterwards.
				sub.RemoveAt(0);
				CreatePath(path, sub);
			} else
			{
				if (!File.Exists(path))
				{
					File.Create(path).Close();
				}
			}
		}
		
		/// <summary>
		/// Reads text from file.
		/// </summary>
		/// <returns>The from file.</returns>
		/// <param name="path">Path.</param>
		private static string ReadFromFile(string path)
		{
			// A missing file reads as an empty string, not an error.
			if (!File.Exists(path))
			{
				return string.Empty;
			}
			
			return File.ReadAllText(path, Encoding.UTF8);
		}
		
		/// <summary>
		/// Writes text to file.
		/// </summary>
		/// <param name="filePath">File path.</param>
		/// <param name="data">Data.</param>
		private static void WriteToFile(string root, string filePath, string data)
		{
			string fullPath = root + "/" + filePath;
			Debug.Log("Save file: " + fullPath);
			// Ensures the folders exist and creates an empty temporary file beside the old one,
			// which WriteAllText then overwrites; a failed write leaves the old file as it was.
			CreatePath(root, (filePath + ".tmp").Split(DIRECTORY_SEPARATOR));
			File.WriteAllText(fullPath + ".tmp", data, Encoding.UTF8);
			if (File.Exists(fullPath))
			{
				// The old file is deleted only once the new text is written in full.
				File.Delete(fullPath);
			}
			File.Move(fullPath + ".tmp", fullPath);
		}
		#endregion














		#region Config methods
		/// <summary>
		/// Loads the game's config.
		/// </summary>
		/// <returns>The game config.</returns>
		private static GameConfig LoadGameConfig()
		{
			string path = MakePath(rootPath, FILEPATH_CONFIG);

			Debug.Log("Check config file: " + path);
			// если такого файла нет, то создаем конфиг и инициализируем настройки
			// для данного устройства.
			if (!File.Exists(path))
			{
				// First run on a device: defaults are written to disk at once so later loads take
				// the file path.
				GameConfig newGC = new GameConfig();
				SaveGameConfig(newGC);
				return newGC;
			} else
			{
				string serializedStr = ReadFromFile(path);
				// An empty or malformed file gives whatever XmlSerialization.Deserialize returns
				// for bad input; no fallback to defaults is made here.
				return XmlSerialization.Deserialize<GameConfig>(serializedStr);
			}
		}

		/// <summary>
		/// Saves the game config.
		/// </summary>
		/// <param name="config">Config.</param>
		private static void SaveGameConfig(GameConfig config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config", "Can't save an unspecified game configuration.");
			}

			string serializedStr = XmlSerialization.Serialize<GameConfig>(
				config,
				XmlSerialization.EmptyNamespaces);

			WriteToFile(rootPath, FILEPATH_CONFIG, serializedStr);
		}

		/// <summary>
		/// Saves current game configuration.
		/// </summary>
		public static void SaveGameConfig()
		{
			SaveGameConfig(instance._gameConfig);
		}
		#endregion

























		#region Global statistics methods
		/// <summary>
		/// Loads global statistics
		/// </summary>
		/// <returns>The game config.</returns>
		private static GlobalStats LoadGlobalStats()
		{
			string path = MakePath(rootPath, FILEPATH_GLOBAL_STATS_XML);

			// если такого файла нет, то создаем конфиг и инициализируем настройки
			// для данного устройства.
			if (!File.Exists(path))
			{
				GlobalStats newGS = new GlobalStats();
				// The new empty stats file is saved immediately, mirroring the config first-run
				// path.
				SaveGlobalStats(newGS);
				return newGS;
			} else
			{
				string serializedStr = ReadFromFile(path);
				return XmlSerialization.Deserialize<GlobalStats>(serializedStr);
			}
		}
		
		/// <summary>
		/// Saves the global statistics.
		/// </summary>
		/// <param name="config">Config.</param>
		private static void SaveGlobalStats(GlobalStats globalStats)
		{
			if (globalStats == null)
			{
				throw new ArgumentNullException("globalStats", "Can't save an unspecified global statistics.");
			}
			
			string serializedStr = XmlSerialization.Serialize<GlobalStats>(
				globalStats,
				XmlSerialization.EmptyNamespaces);
			
			WriteToFile(rootPath, FILEPATH_GLOBAL_STATS_XML, serializedStr);
		}
		#endregion









		#region Player statistics methods
		/// <summary>
		/// Loads player statistics by player name.
		/// </summary>
		/// <returns>The player stats.</returns>
		/// <param name="playerName">Player name.</param>
		private static PlayerStats LoadPlayerStats(string playerName)
		{
			if (string.IsNullOrEmpty(playerName))
			{
				throw new ArgumentNullException("playerName", "Can't load a statistics of an unspecified player.");
			}

			// The file name comes straight from the player name, e.g. "Ann" gives
			// Stats/Players/Ann_Stats.xml, so names must be valid file names.
			string path = MakePath(rootPath, GetPlayerStatsFilePath(playerName, PLAYER_STATS_EXT_XML));

			// если такого файла нет, то создаем статистику игрока.
			if (!File.Exists(path))
			{
				PlayerStats newPs = new PlayerStats();
				// Needs instance set, so this only works after Init.
				if (playerName.Equals(instance.developerProfileName))
				{
					newPs.finishedScenes = 1000;
				}
				SavePlayerStats(newPs, playerName);
				return newPs;
			} else
			{
				string serializedStr = ReadFromFile(path);
				return XmlSerialization.Deserialize<PlayerStats>(serializedStr);
			}
		}

		/// <summary>
		/// Saves the player statistics.
		/// </summary>
		/// <param name="playerStats">Player stats.</param>
		/// <param name="playerName">Player name.</param>
		private static void SavePlayerStats(PlayerStats playerStats, string playerName)
		{
			if (string.IsNullOrEmpty(playerName))
			{
				throw new ArgumentNullException("playerName", "Can't save a statistics of an unspecified player.");
			}

			if (playerStats == null)
			{
				throw new ArgumentNullException("playerStats", "Can't save a player whose statistics is null.");
			}

			string serializedStr = XmlSerialization.Serialize<PlayerStats>(
				playerStats,
				XmlSerialization.EmptyNamespaces);
			
			WriteToFile(rootPath, GetPlayerStatsFilePath(playerName, PLAYER_STATS_EXT_XML), serializedStr);
		}

		/// <summary>
		/// Removes the player statistics.
		/// </summary>
		/// <param name="playerName">Player name.</param>
		private static void RemovePlayerStats(string playerName)
		{
			if (string.IsNullOrEmpty(playerName))
			{
				throw new ArgumentNullException("playerName", "Can't remove a statistics of an unspecified player.");
			}

			string path = MakePath(rootPath, GetPlayerStatsFilePath(playerName, PLAYER_STATS_EXT_XML));
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}
		#endregion















		#region Profile control methods
		/// <summary>
		/// Selects the player.
		/// </summary>
		/// <returns><c>true</c>, if player has been selrected, <c>false</c> otherwise.</returns>
		/// <param name="player">Player.</param>
		public static void SelectPlayer(PlayerInfo player)
		{
			if (PlayerInfo.IsNullOrEmpty(player))
			{
				throw new ArgumentNullException("player", "Can't select an unspecified player.");
			}
			// get player stats and assign it to fields.
			instance._playerStats = LoadPlayerStats(player.name);
			// check whether the player exists in list of players, if not create new info.
			if (!instance._globalStats.PlayerExists(player))
			{
				instance._globalStats.AddPlayer(player);
			}
			// assign selected as last player.
			instance._globalStats.lastPlayer = player;
			SaveGlobalStats(instance._globalStats);
		}

		public static void SelectPlayer(string playerName)
		{
			if (string.IsNullOrEmpty(playerName))
			{
				throw new ArgumentNullException("playerName", "Can't select an unspecified player.");
			}
			
			// get player stats and assign it to fields.
			instance._playerStats = LoadPlayerStats(playerName);
			// check whether the player exists in list of players, if not create new info.
			if (!instance._globalStats.PlayerExists(playerName))
			{
				instance._globalStats.AddPlayer(new PlayerInfo(playerName));
			}
			// assign selected as last player.
			instance._globalStats.lastPlayer = instance._globalStats.GetPlayerInfo(playerName);
			SaveGlobalStats(instance._globalStats);
		}

		/// <summary>
		/// Removes the player.
		/// </summary>
		/// <param name="playerName">Player name.</param>
		public static void RemovePlayer(string playerName)
		{
			if (string.IsNullOrEmpty(playerName))
			{
				throw new ArgumentNullException("playerName", "Can't remove an unspecified player.");
			}
			// remove player from profiles list.
			PlayerInfo playerInfo = instance._globalStats.GetPlayerInfo(playerName);
			// Unknown names change nothing except that GlobalStats is saved again.
			if (!PlayerInfo.IsNullOrEmpty(playerInfo))
			{
				instance._globalStats.RemovePlayer(playerInfo);
				// remove appropriate player statistics.
				RemovePlayerStats(playerName);
			}
			// if no current player remains, reset player stats and save data.
			if (PlayerInfo.IsNullOrEmpty(instance._globalStats.lastPlayer))
			{
				instance._playerStats = null;
			}
			SaveGlobalStats(instance._globalStats);
		}

		/// <summary>
		/// Gets the players.
		/// </summary>
		/// <value>The players.</value>
		public static PlayerInfo[] Players
		{
			get
			{
				return instance._globalStats.players;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has player.
		/// </summary>
		/// <value><c>true</c> if this instance has player; otherwise, <c>false</c>.</value>
		public static bool HasPlayer
		{
			get
			{
				return !PlayerInfo.IsNullOrEmpty(instance._globalStats.lastPlayer);
			}
		}
		
		/// <summary>
		/// Checks whether the player given exists.
		/// </summary>
		/// <returns><c>true</c>, if exists, <c>false</c> otherwise.</returns>
		/// <param name="player">Player.</param>
		public static bool PlayerExists(string player)
		{
			return instance._globalStats.PlayerExists(player);
		}

		/// <summary>
		/// Gets the name of the current player.
		/// </summary>
		/// <value>The name of the current player.</value>
		public static string CurrentPlayerName
		{
			get
			{
				// Throws when no player is selected; check HasPlayer first.
				return instance._globalStats.lastPlayer.name;
			}
		}
		#endregion










		#region General methods
		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public static void Init()
		{
			// find instance.
			instance = FindObjectOfType<ProfileManager>();
			// create folder structure.
			CheckAndCreateFolderStructure();
			// load all data from files.
			LoadAll();
			// apply configuration.
			instance._gameConfig.ApplyAll();
		}
		
		/// <summary>
		/// Cleanup this instance.
		/// </summary>
		public static void Cleanup()
		{
			instance = null;
		}
		
		/// <summary>
		/// Loads configs and stats.
		/// </summary>
		public static void LoadAll()
		{
			instance._gameConfig = LoadGameConfig();
			instance._globalStats = LoadGlobalStats();
			// Also drops a lastPlayer missing from the list, so a deleted profile is not
			// reselected on startup.
			if (instance._globalStats.LastPlayerExists())
			{
				SelectPlayer(instance._globalStats.lastPlayer);
			}
		}
		
		/// <summary>
		/// Saves configs and stats.
		/// </summary>
		public static void SaveAll()
		{
			// Nothing is written unless the game started correctly, so a failed start cannot
			// overwrite saved data.
			if (!GameManager.StartedCorrectly)
			{
				return;
			}
			
			SaveGameConfig(instance._gameConfig);
			
			SaveGlobalStats(instance._globalStats);
			
			if (HasPlayer)
			{
				SavePlayerStats(instance._playerStats, CurrentPlayerName);
			}
		}
		#endregion













		#region Playing

		public static int LastPlayedScene
		{
			get
			{
				// Without a selected player getters return defaults: -1 here, 0 finished scenes,
				// Neutral side.
				if (!HasPlayer)
				{
					return -1;
				}
				return instance._playerStats.lastPlayedScene;
			}
			
			set
			{
				// Setters ignore writes before a correct start or with no player selected.
				if (!GameManager.StartedCorrectly)
				{
					return;
				}
				if (!HasPlayer)
				{
					return;
				}
				instance._playerStats.lastPlayedScene = value;
			}
		}

		public static int FinishedScenes
		{
			get
			{
				if (!HasPlayer)
				{
					return 0;
				}
				return instance._playerStats.finishedScenes;
			}
			
			set
			{
				if (!GameManager.StartedCorrectly)
				{
					return;
				}
				if (!HasPlayer)
				{
					return;
				}
				instance._playerStats.finishedScenes = value;
			}
		}

		public static ChosenSide ChosenSide
		{
			get
			{
				if (!HasPlayer)
				{
					return ChosenSide.Neutral;
				}
				return instance._playerStats.chosenSide;
			}
			
			set
			{
				if (!GameManager.StartedCorrectly)
				{
					return;
				}
				if (!HasPlayer)
				{
					return;
				}
				instance._playerStats.chosenSide = value;
			}
		}
		#endregion

		public static GameConfig Config
		{
			get
			{
				return instance._gameConfig;
			}
		}
		
		
		public static void AddAchievement(string achID)
		{
			// Achievements live in global stats but are recorded only while a player is selected.
			if (!HasPlayer)
			{
				return;
			}
			
			instance._globalStats.AddAchievement(achID);
		}
		
		
		public static void AddAchievement(string achID, string arg0)
		{
			if (!HasPlayer)
			{
				return;
			}
			
			instance._globalStats.AddAchievement(achID, arg0);
		}
		
		
		public static void SetAchievement(string achID, string arg0)
		{
			if (!HasPlayer)
			{
				return;
			}
			
			instance._globalStats.SetAchievement(achID, arg0);
		}
		#region Unity methods
		void Awake()
		{
			// Keeps one ProfileManager: a later copy destroys its own GameObject at once.
			if (_instance != null && _instance != this)
			{
				DestroyImmediate(gameObject);
				return;
			}
			
			if (_instance != null)
			{
				return;
			}
			_instance = this;
		}
		#endregion
	}
}
