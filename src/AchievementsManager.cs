/*
 * Grants achievements by routing game events to configured rules. Init finds the scene's manager,
 * and InitInstance gathers both inspector arrays into one list and one dictionary, then subscribes
 * to the scene start, restart, finish and item-accumulation messages. Start and restart reset
 * every rule's state. Finish and accumulation events run only while the current scene type is
 * Playing, and they call Check on every rule with a type id first; each rule ignores calls whose
 * id isn't its own. A rule that matches passes its apiName to ProfileManager.AddAchievement.
 */
using UnityEngine;
using System.Collections.Generic;

using Game;

public class AchievementsManager : MonoBehaviour {
    public enum CounterComparationMode
    {
        EqualsTo = 0,
        LessThan,
        GreaterThan,
        LessOrEqual,
        GreaterOrEqual,        
    }

    [System.Serializable]
    public abstract class AchievementInfo {
        public string apiName = string.Empty;

        public string locKey {
            get {
                return apiName;
            }
        }

        public virtual string typeID {
            get {
                return "Undefined";
            }
        }

        /// <summary>
        /// Tests i1 against i2 in the order given, so (5, 3, GreaterOrEqual) is true; a mode value
        /// outside the listed cases falls back to equality.
        /// </summary>
        protected bool Compare (int i1, int i2, CounterComparationMode comparation)
        {
            switch (comparation)
            {
                case CounterComparationMode.EqualsTo:
                    { 
                        return i1 == i2;
                    }
                case CounterComparationMode.LessThan:
                    {
                        return i1 < i2;
                    }
                case CounterComparationMode.LessOrEqual:
                    {
                        return i1 <= i2;
                    }
                case CounterComparationMode.GreaterThan:
                    {
                        return i1 > i2;
                    }
                case CounterComparationMode.GreaterOrEqual:
                    {
                        return i1 >= i2;                                                
                    }
            }

            return i1 == i2;
        }
        public abstract void Reset ();
        /// <summary>
        /// Implementations cast objs[0] and objs[1] to string before anything else, so callers must
        /// pass at least a type id and a scene name.
        /// </summary>
        public abstract void Check (params object[] objs);
    }

    [System.Serializable]
    public class Ach_FinishScene : AchievementInfo {
        public const string TYPE_ID = "Ach_FinishScene";

        [ScenePrefixSelector ("")]
        public string scene = string.Empty;
        public ChosenSide side = ChosenSide.Neutral;

        public override string typeID {
            get {
                return Ach_FinishScene.TYPE_ID;
            }
        }

        public override void Reset()
        {
        }

        /// <summary>
        /// Reached from OnSceneFinished with two arguments; grants only when the type id, the exact
        /// scene string and the profile's chosen side all match.
        /// </summary>
        public override void Check(params object[] objs)
        {
            string objTypeId = (string)objs[0];

            if (objTypeId != Ach_FinishScene.TYPE_ID)
                return;

            string sceneName = (string)objs[1];            
            
            if (scene != sceneName)
                return;

            if (side != ProfileManager.ChosenSide) 
                return;
            
            ProfileManager.AddAchievement(apiName);
        }
    }

    [System.Serializable]
    public class Ach_AccumInScene : AchievementInfo
    {
        public const string TYPE_ID = "Ach_AccumInScene";

        [ScenePrefixSelector("")]
        public string specifiedScenePrefix = string.Empty;

        public bool checkOnFinishScene = false;
        public bool checkSpecifiedScene = false;

        public string itemsKey = string.Empty;
        public int targetCount = 0;
        public CounterComparationMode comparationMode = CounterComparationMode.EqualsTo;

        /// <summary>
        /// Seconds of real time; zero or less disables the window and the counter grows until
        /// Reset.
        /// </summary>
        public float timeout = 0;
        public bool hasTimeout {
            get {
                return timeout > 0;
            }
        }

        public bool dontAccum = false;

        /// <summary>
        /// Starts at 0 after Reset, so the first timed call clears the counter and opens a new
        /// window once realtime has passed the timeout.
        /// </summary>
        float _lastTime = 0;
        int _counter = 0;

        public override string typeID
        {
            get
            {
                return Ach_AccumInScene.TYPE_ID;
            }
        }

        public override void Reset()
        {
            _lastTime = 0;
            _counter = 0;
        }

        public override void Check(params object[] objs)
        {
            string typeId = (string)objs[0];

            if (typeId != Ach_AccumInScene.TYPE_ID)
                return;
            
            string sceneName = (string)objs[1];

            // Four arguments come from OnAccumItem, and two come from OnSceneFinished; any other
            // length does nothing.
            if (objs.Length == 4) 
            {                
                string itemsKey = (string)objs[2];
                int count = (int)objs[3];

                if (this.itemsKey != itemsKey)
                    return;

                if (hasTimeout) {                    
                    // With timeout 5 and _lastTime 10, a call at 16 gives 15 <= 16, which clears
                    // the counter and restarts the window at 16; a call at 14 keeps adding to it.
                    if (_lastTime + timeout <= Time.realtimeSinceStartup) {
                        _counter = 0;
                        _lastTime = Time.realtimeSinceStartup;
                    }
                }

                // The counter then holds only this event's count, so the comparison tests a single
                // event rather than a running total.
                if (dontAccum)
                {
                    _counter = 0;
                }

                _counter += count;

                // The counter still accumulates above, but the comparison is deferred to the
                // two-argument finish call.
                if (checkOnFinishScene)
                    return;
                    
                if (checkSpecifiedScene && (specifiedScenePrefix != sceneName))
                    return;
                    
                if (Compare (_counter, targetCount, comparationMode))
                    ProfileManager.AddAchievement(apiName);

                return;
            }
            else if (objs.Length == 2)
            {
                // The finish call only evaluates rules that are configured to wait for it.
                if (!checkOnFinishScene)
                    return;
                
                if (checkSpecifiedScene && (specifiedScenePrefix != sceneName))
                    return;

                if (Compare(_counter, targetCount, comparationMode))
                    ProfileManager.AddAchievement(apiName);

                return;
            }            
        }
    }
       
    private static AchievementsManager _instance = null;
	private static AchievementsManager instance
	{
		get
		{
			return _instance;
		}
	}

    public Ach_FinishScene[] achievements_FinishScene = new Ach_FinishScene[0];
    public Ach_AccumInScene[] achievements_AccumInScene = new Ach_AccumInScene[0];

    Dictionary<string, AchievementInfo> _achDict;
    List<AchievementInfo> _achList;

    public void CacheAchArray (AchievementInfo[] achievements) {
        for (int i = 0; i < achievements.Length; i++)
        {
            AchievementInfo ach = achievements[i];
            // Dictionary.Add throws on an apiName that repeats, even across the two arrays, and on
            // a null apiName; that would abort the rest of InitInstance, including the listener
            // registration.
            _achDict.Add(ach.apiName, ach);
            _achList.Add(ach);
        }
    }

	public void InitInstance() {
        _achDict = new Dictionary<string, AchievementInfo>();
        _achList = new List<AchievementInfo>();

        CacheAchArray(achievements_FinishScene);
        CacheAchArray(achievements_AccumInScene);
               
        Messenger.AddListener(GameEvent.OnSceneStarted.ToString(), OnSceneStarted);
        Messenger.AddListener(GameEvent.OnRestartMiniGame.ToString(), OnRestartMiniGame);
        Messenger.AddListener(GameEvent.OnSceneFinished.ToString(), OnSceneFinished);
        Messenger.AddListener<string, int>(GameEvent.OnAccumItem.ToString(), OnAccumItem);

        Messenger.MarkAsPermanent(GameEvent.OnSceneStarted.ToString());
        Messenger.MarkAsPermanent(GameEvent.OnSceneFinished.ToString());
        Messenger.MarkAsPermanent(GameEvent.OnAccumItem.ToString());
	}

	public static void Init() {
		// FindObjectOfType returns null when no manager exists, and the next line would then
		// throw; Init must run before any of the static handlers, which all read _instance.
		_instance = FindObjectOfType<AchievementsManager>();
		_instance.InitInstance();
	}

    /// <summary>
    /// Clears timeout windows and counters so accumulation starts fresh for each scene;
    /// OnRestartMiniGame does the same on a restart.
    /// </summary>
    public static void OnSceneStarted ()
    {
        for (int i = 0; i < _instance._achList.Count; i++)
        {
            _instance._achList[i].Reset();
        }
    }

    public static void OnRestartMiniGame ()
    {
        for (int i = 0; i < _instance._achList.Count; i++)
        {
            _instance._achList[i].Reset();
        }
    }

    public void OnSceneFinished()
    {
        if (GameManager.currentSceneType != GameManager.CurrentSceneType.Playing)
            return;

        string scenePrefix = GameManager.ScenePrefix;

        for (int i = 0; i < _achList.Count; i ++) {
            AchievementInfo ach = _achList[i];
            // Both type ids are sent to each rule, and each rule acts only on the call carrying
            // its own id.
            ach.Check(Ach_FinishScene.TYPE_ID, scenePrefix);
            ach.Check(Ach_AccumInScene.TYPE_ID, scenePrefix);
        }
    }

    public void OnAccumItem(string itemKey, int count)
    {
        if (GameManager.currentSceneType != GameManager.CurrentSceneType.Playing)
            return;

        string scenePrefix = GameManager.ScenePrefix;

        for (int i = 0; i < _achList.Count; i++)
        {
            AchievementInfo ach = _achList[i];
            // Ach_FinishScene rules ignore this call through their type id check; the count
            // reaches Ach_AccumInScene boxed and is unboxed there.
            ach.Check(Ach_AccumInScene.TYPE_ID, scenePrefix, itemKey, count);
        }
    }
}
