using UnityEngine;
using System.Collections.Generic;
using Game;

[System.Serializable]
public class QuestOutcome
{
	[QuestState]
	public TM_QuestStateData questState;
	[InventoryItemName]
	public string triggerObject;
	public Transform appliedObject;
	public SpriteDrawData[] cards;
}

[System.Serializable]
public class QuestData : ScriptableObject
{
	public QuestOutcome[] oucomes;
}

namespace Game
{
	/// <summary>
	/// Keeps the current quest state and groups of objects to find.
	/// </summary>
	public class QuestManager : MonoBehaviour
	{
		#region Quest description

		[System.Serializable]
		public class QuestData
		{
			public string key;
			[QuestState]
			public TM_QuestStateData outState;
			[InventoryItemName]
			public string[] items;
		}

		public QuestData[] quests = new QuestData[0];

		[QuestState]
		public TM_QuestStateData defaultState;
		[QuestState]
		public TM_QuestStateData lastState;
		#endregion

		#region Variables
		private static QuestManager _instance;

		private QuestData currentQuest;
		#endregion

		private ObjectToFind[] _otfAll;
		private Dictionary<string, int> _otfGroupCount;
		private Dictionary<string, List<ObjectToFind>> _otfGrouped;

		public static ObjectToFind[] otfAll
		{
			get
			{
				// Returns a copy of the array, so callers cannot reorder or replace the found
				// objects.
				return (ObjectToFind[])instance._otfAll.Clone();
			}
		}

		#region Properties
		private static QuestManager instance
		{
			get
			{
				return _instance;
			}

			set
			{
				_instance = value;
			}
		}
		#endregion

		/// <summary>
		/// Initializes this component.
		/// </summary>
		public static void Init()
		{
			instance = FindObjectOfType<QuestManager>();

			// currentQuest is null if no entry in quests has the default state's key.
			instance.currentQuest = NameToQuestData(instance.defaultState.value);

			instance.FindAllObjectsToFind();
		}
	
		
		/// <summary>
		/// Cleans up this manager.
		/// </summary>
		public static void Cleanup()
		{
			instance = null;
		}
		
		/// <summary>
		/// Changes the quest state.
		/// </summary>
		/// <param name="questState">New quest state.</param>
		public static void ChangeQuestState(string questState)
		{
			instance.currentQuest = NameToQuestData(questState);

			// sending event to all objects that we have changed quest state.
			Messenger.Broadcast(GameEvent.QuestManager_OnChangeQuestState.ToString());
		}

		/// <summary>
		/// Gets value of default state.
		/// </summary>
		/// <returns>Value of default state.</returns>
		public static string GetDefaultQuestValue()
		{
			return instance.defaultState.value;
		}

		/// <summary>
		/// Gets value of current state.
		/// </summary>
		/// <returns>Value of current state</returns>
		public static string GetCurrentQuestValue()
		{
			// These accessors throw when currentQuest is null; only QuestObjects checks for it.
			return instance.currentQuest.key;
		}

		
		/// <summary>
		/// Gets value of out state.
		/// </summary>
		/// <returns>Value of out state</returns>
		public static string GetOutQuestValue()
		{
			return instance.currentQuest.outState.value;
		}

		/// <summary>
		/// Test quest value with the key.
		/// </summary>
		/// <param name="testingValue">Key to testing.</param>
		/// <returns>Results of the testing.</returns>
		public static bool TestQuest(string testingValue)
		{
			return instance.currentQuest.key == testingValue;

		}

		public static string[] QuestObjects()
		{
			// No current quest gives an empty array, not null.
			return instance.currentQuest != null ? instance.currentQuest.items : new string[0];
		}

		/// <summary>
		/// Determines whether this instance is last quest.
		/// </summary>
		/// <returns><c>true</c> if this instance is last quest; otherwise, <c>false</c>.</returns>
		public static bool IsOnLastQuest()
		{
			return instance.currentQuest.key == instance.lastState.value;
		}

		public static int GetCountInGroup(string key)
		{
			int count;
			// -1 means no group with this caption exists, while 0 means all of its objects are
			// found.
			if (instance._otfGroupCount.TryGetValue(key, out count))
			{
				return count;
			}
			
			return -1;
		}
		
		/// <summary>
		/// Unknown keys are ignored.
		/// </summary>
		public static void DecreaseCountInGroup(string key)
		{
			if (instance._otfGroupCount.ContainsKey(key))
			{
				// Counts stop at zero, so extra decreases do not go negative.
				if (instance._otfGroupCount[key] == 0)
				{
					return;
				}
				instance._otfGroupCount[key]--;
			}
		}

		public static int GetGroupsCount()
		{
			return instance._otfGroupCount.Keys.Count;
		}

		public static string[] GetGroupNames()
		{
			string[] names = new string[instance._otfGroupCount.Keys.Count];
			int i = 0;
			foreach (string key in instance._otfGroupCount.Keys)
			{
				names[i++] = key;
			}

			return names;
		}

		public static ObjectToFind[] GetOtfInGroup(string key)
		{
			List<ObjectToFind> otfGroup = null;

			// Returns null for an unknown group, and a new array on each call otherwise.
			if (instance._otfGrouped.TryGetValue(key, out otfGroup))
			{
				return otfGroup.ToArray();
			}

			return null;
		}

		/// <summary>
		/// Rebuilds both maps from the objects in the loaded scenes; only Group objects are
		/// counted, keyed by caption, e.g. three with caption "A" give count 3 and a list of three.
		/// </summary>
		public void FindAllObjectsToFind()
		{
			_otfAll = FindObjectsOfType<ObjectToFind>();
			_otfGroupCount = new Dictionary<string, int>();
			_otfGrouped = new Dictionary<string, List<ObjectToFind>>();

			for (int i = 0; i < _otfAll.Length; ++i)
			{
				ObjectToFind otf = _otfAll[i];
				if (otf.type == OTFType.Group)
				{
					int count = 0;
					// The count for a caption and its list are created together, so both maps
					// always hold the same keys.
					if (_otfGroupCount.TryGetValue(otf.caption, out count))
					{
						_otfGroupCount[otf.caption] = count + 1;
					}
					else
					{
						_otfGroupCount.Add(otf.caption, 1);
						_otfGrouped.Add(otf.caption, new List<ObjectToFind>());
					}

					_otfGrouped[otf.caption].Add(otf);
				}
			}
		}

		#region Private methods
		/// <summary>
		/// Returns the first quest with the key, or null when none matches.
		/// </summary>
		static QuestData NameToQuestData(string questName)
		{
			foreach (var q in instance.quests)
			{
				if (q.key == questName)
				{
					return q;
				}
			}
			return null;
		}

		#endregion

	}
}
