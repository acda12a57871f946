/*
 * Drives a hidden-object scene. InitHandler registers every object to find and builds the pool of
 * remaining candidates, in which a group is represented by its first member. Entering
 * FindObjects_LookingForObjects draws up to targetCount random candidates into the base target
 * list, expands groups into the full current list, removes the drawn targets from the pool, and
 * activates them. Each found-object event checks whether every base target, including every group
 * member, is found. When all are found, the state switches to FindObjects_AllObjectsAreFound, and
 * the HUD's callback fires the one-shot onSearchFinishedDelegate, which ends the SetOTFs
 * coroutine. Parallax camera moves follow hint events and state changes, and ShowQMsg shows keyed
 * quest messages and waits for any button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Game
{
    /// <summary>
    /// Serialized lists of time-interval indices and quest states, used as one enabling condition
    /// for an object.
    /// </summary>
    [System.Serializable]
    public class ObjectToFindCondition
    {
        [TM_IntervalIndex]
        public List<int>                timeIntervals   = new List<int>();

        [QuestState]
        public List<TM_QuestStateData>  quests          = new List<TM_QuestStateData>();
    }

    /// <summary>
    /// Per-object settings matched to a scene object by keyName in InitHandler and passed to that
    /// object's init.
    /// </summary>
    [System.Serializable]
    public class ObjectToFindSpecialSetting
    {
        [OTFOnScene]
        public string keyName;

        public ObjectToFindCondition[]  enabledCondition = new ObjectToFindCondition[0];
        public bool                     isTriggerObject;
    }

    public class SceneManager_FindObjects : SceneManager
    {
        public const string                         FOCUS_CAMERA_PATH           = "Prefabs/Camera_Focus";

        /// <summary>
        /// Rebuilt in InitHandler and keyed by object name; static, so each scene initialization
        /// replaces the previous scene's dictionary.
        /// </summary>
        protected static Dictionary<string, ObjectToFind>   otfDictionary       = null;

        #region Properties
        /// <summary>
        /// Pool of objects not yet drawn as targets; a group appears here only through its first
        /// member.
        /// </summary>
        protected ObjectToFind[]        _allObjectsToFindRemains                = new ObjectToFind[0];
        /// <summary>
        /// Targets as drawn, with one entry per group; group completion checks and replacement work
        /// on this list.
        /// </summary>
        protected ObjectToFind[]        _currentObjectsToFind_base              = new ObjectToFind[0];
        /// <summary>
        /// The base list with each group expanded to all of its members; this is the list that gets
        /// activated and skipped.
        /// </summary>
        protected ObjectToFind[]        _currentObjectsToFind                   = new ObjectToFind[0];

        public AnimationClip            onOtfClick;
        public ObjectToFindSpecialSetting[] objectsToFindSettings;

        public System.Action            onSearchFinishedDelegate;
        public SpriteDrawData           diaryImage;

        [AudioKeySelectorAttribute("")]
        public string                   onClickWrongPlaceSfxKey = string.Empty;

        /// <summary>
        /// Number of targets CreateListOfOTF tries to fill; fewer are used when there are not
        /// enough candidates.
        /// </summary>
        public int                      targetCount                             = 6;
        public float                    speedCoefOnHighlight                    = 1f;
        public float                    speedCoefOnFlyOverScene                 = 1f;

        [AudioKeySelectorAttribute("")]
        public string                   onFoundObjectSfxKey                     = string.Empty;

        /// <summary>
        /// Remembers whether targets should be visible, so a later UpdateObjectsToFind re-activates
        /// new targets only if they were active before.
        /// </summary>
        bool 							_isCurrentOTFActive                     = false;
        /// <summary>
        /// Taken from the first state argument each time FindObjects_LookingForObjects is entered.
        /// </summary>
        bool                            _lastTimeSetOTF                         = false;
        bool                            _usePlayerInputInParallax               = false;
        #endregion // Properties

        #region Get&Set&Is
        /// <summary>
        /// Assumes the active scene manager is a SceneManager_FindObjects. It returns null when the
        /// diary image has no atlas name.
        /// </summary>
        public static SpriteDrawData GetDiaryImage()
        {
            var sceneManager = SceneManager.instance as SceneManager_FindObjects;
            return string.IsNullOrEmpty(sceneManager.diaryImage.atlasName) ? null : sceneManager.diaryImage;
        }

        public static bool IsLastTimeSetOTF()
        {
            return (SceneManager.instance as SceneManager_FindObjects)._lastTimeSetOTF;
        }

        public void ChangeQuestState(string questValue)
        {
            QuestManager.ChangeQuestState(questValue);
        }

        /// <summary>
        /// Uses TM_Timer's current gameplay interval, so TM_Timer must already be initialized
        /// (InitHandler does this).
        /// </summary>
        public virtual void ResetAllObjectsStates()
        {
            foreach (ObjectToFind otf in QuestManager.otfAll)
            {
                otf.ResetStates(TM_Timer.self.gameplayInterval);
            }
        }

        protected virtual void OnGetNewOTF(ObjectToFind otf)
        {

        }

        /// <summary>
        /// Draws one random candidate and removes it from the pool. When none qualifies,
        /// OnGetNewOTF still runs, with null, and null is returned.
        /// </summary>
        public ObjectToFind GetNewObjectToFind()
        {
            ObjectToFind result = null;
            lock (_allObjectsToFindRemains)
            {
                ObjectToFind[] rnd = GetRandomObjects(1);
                if (rnd.Length == 0)
                {
                    OnGetNewOTF(null);
                    return null;
                }
                result = rnd[0];
                List<ObjectToFind> temp = new List<ObjectToFind>(_allObjectsToFindRemains);
                temp.Remove(result);
                _allObjectsToFindRemains = temp.ToArray();
            }
            OnGetNewOTF(result);

            return result;
        }

        /// <summary>
        /// Activates the new target, or every member if it is a group, then overwrites only the
        /// first slot holding oldOTF. If oldOTF is absent, the base list is unchanged but the new
        /// object is still activated. The expanded list is rebuilt either way.
        /// </summary>
        public void ReplaceObjectToFind(ObjectToFind oldOTF, ObjectToFind newOTF)
        {
            lock (_currentObjectsToFind_base)
            {
                if (newOTF.type == OTFType.Group)
                {
                    ObjectToFind[] group = QuestManager.GetOtfInGroup(newOTF.caption);
                    foreach (var o in group)
                    {
                        o.SetToActiveToFind(true);
                    }
                }
                else
                {
                    newOTF.SetToActiveToFind(true);
                }

                for (int i = 0; i < _currentObjectsToFind_base.Length; i++)
                {
                    if (oldOTF == _currentObjectsToFind_base[i])
                    {
                        _currentObjectsToFind_base[i] = newOTF;
                        break;
                    }
                }
            }
            CreateCurrentOTFList();
        }

        /// <summary>
        /// Candidates must be Default or Group type, not found, passing their own Evaluate check,
        /// and not trigger objects. The count is clamped: asking for 6 with 4 candidates returns 4,
        /// and a negative request returns an empty array.
        /// </summary>
        protected ObjectToFind[]        GetRandomObjects(int objectsNumber)
        {
            List<ObjectToFind> candidates = new List<ObjectToFind>();
            foreach (ObjectToFind otf in _allObjectsToFindRemains)
            {
                if (otf.type == OTFType.Default || otf.type == OTFType.Group)
                {
                    if (!otf.isFound && otf.Evaluate() && !otf.isTriggerObject)
                    {
                        candidates.Add(otf);
                    }
                }
            }

            candidates.Shuffle();
            int length  = Mathf.Clamp(objectsNumber, 0, candidates.Count);

            return candidates.GetRange(0, length).ToArray();
        }

        /// <summary>
        /// The loop bound is fixed before members are appended, so appended members are never
        /// expanded again. Example: base [A, G0], where G has members G0, G1 and G2, gives [A, G0,
        /// G1, G2]. Expansion starts at index 1 because the base already holds the group's first
        /// member.
        /// </summary>
        protected void CreateCurrentOTFList()
        {
            lock (_currentObjectsToFind)
            {
                List<ObjectToFind> otfList = new List<ObjectToFind>(_currentObjectsToFind_base);

                for (int i = 0, count = otfList.Count; i < count; ++i)
                {
                    if (otfList[i].type == OTFType.Group)
                    {
                        ObjectToFind[] group = QuestManager.GetOtfInGroup(otfList[i].caption);

                        for (int ii = 1; ii < group.Length; ++ii)
                        {
                            otfList.Add(group[ii]);
                        }
                    }
                }
                _currentObjectsToFind = otfList.ToArray();
            }
        }

        /// <summary>
        /// Tops the base list up to targetCount; after UpdateObjectsToFind clears it, this draws
        /// targetCount fresh targets. OnGetNewOTF is then called once for every base entry,
        /// including entries that were already present.
        /// </summary>
        protected virtual void CreateListOfOTF(List<OTFType> availableTypes)
        {
            List<ObjectToFind> otfList = new List<ObjectToFind>(_currentObjectsToFind_base);
            otfList.AddRange(GetRandomObjects(targetCount - otfList.Count));
            _currentObjectsToFind_base = otfList.ToArray();

            CreateCurrentOTFList();

            foreach(ObjectToFind otf in _currentObjectsToFind_base)
            {
                OnGetNewOTF(otf);
            }
        }

        /// <summary>
        /// Deactivates every object and clears both target lists before refilling, so targets from
        /// the previous round never stay active.
        /// </summary>
        protected void UpdateObjectsToFind(List<OTFType> availableTypes)
        {
            foreach (ObjectToFind otf in QuestManager.otfAll)
            {
                otf.SetToActiveToFind(false);
            }

            _currentObjectsToFind       = new ObjectToFind[0];
            _currentObjectsToFind_base  = new ObjectToFind[0];

            CreateListOfOTF(availableTypes);

            // GetRandomObjects does not remove what it returns, so the drawn targets are removed
            // from the pool here, which stops them from being drawn again.
            List<ObjectToFind> temp = new List<ObjectToFind>(_allObjectsToFindRemains);

            foreach (ObjectToFind otf in _currentObjectsToFind_base)
            {
                if (temp.Contains(otf))
                {
                    temp.Remove(otf);
                }
            }

            _allObjectsToFindRemains = temp.ToArray();

            if (_isCurrentOTFActive)
            {
                foreach (ObjectToFind otf in _currentObjectsToFind)
                {
                    otf.SetToActiveToFind(true);
                }
            }
        }

        public ObjectToFind[]           GetCurrentObjectsToFind_Base()  { return _currentObjectsToFind_base; }
        public ObjectToFind[]           GetCurrentObjectsToFind()       { return _currentObjectsToFind;      }
        #endregion // Get&Set&Is

        #region OTF_Actions
        /// <summary>
        /// Activation is refused while TM_Timer is in a transition; deactivation is always applied.
        /// The flag is stored so later target rounds follow the same setting.
        /// </summary>
        public void                     SetCurrentOTFActive(bool active)
        {
          if (active && TM_Timer.self.onTransition) return; 

          _isCurrentOTFActive = active;
          foreach(ObjectToFind otf in _currentObjectsToFind)
            otf.SetToActiveToFind(active);
        }

        /// <summary>
        /// Subscribed to the found-object event in InitHandler. A group counts as complete only
        /// when every member is found. The first unfound entry ends the scan, and only a fully
        /// found base list switches the state.
        /// </summary>
        protected virtual void OnObjectClick(ObjectToFind clickedObject)
        {
            AudioSourceExtended.Play(transform.position, onFoundObjectSfxKey, 1, false, false, false, false);

            (UI_HUD.current as HUD_FindObjects).OnObjectToFindClick(clickedObject);

            bool categoryComplete = true;
            foreach (ObjectToFind otf in _currentObjectsToFind_base)
            {
                if (otf.type == OTFType.Group)
                {
                    foreach (ObjectToFind member in QuestManager.GetOtfInGroup(otf.caption))
                    {
                        if (!member.isFound)
                        {
                            categoryComplete = false;
                            break;
                        }
                    }

                    if (!categoryComplete) 
                        break;
                }
                else
                {
                    if (!otf.isFound)
                    {
                        categoryComplete = false;
                        break;
                    }
                }
            }

            if(categoryComplete)
            {
                SceneManager.SetState(GameState.FindObjects_AllObjectsAreFound, null, null);
            }
        }

        /// <summary>
        /// Clears the delegate after calling it, so each search-finished callback fires at most
        /// once.
        /// </summary>
        protected void OnSearchFinished()
        {
            if (onSearchFinishedDelegate != null)
            {
                onSearchFinishedDelegate();
                onSearchFinishedDelegate = null;
            }
        }

        protected virtual void OnChangeQuestState()
        {

        }
        #endregion // OTF_Actions

        #region OnClicks

        public virtual void OnClickEmptySpace()
        {

        }

        #endregion // OnClicks

        #region Parallax

        /// <summary>
        /// Hint events take over the camera: player input is turned off, and the camera moves to
        /// the hinted object only during the search state.
        /// </summary>
        void OnHighlightIn(Transform obj)
        {
            ParallaxScript.UsePlayerInput = false;

            if (currentState == GameState.FindObjects_LookingForObjects)
            {
                ParallaxScript.Instance.MoveToTarget(obj, speedCoefOnHighlight);
            }
        }

        void OnHighlightOut()
        {
            ParallaxScript.UsePlayerInput = true;

            if (currentState == GameState.FindObjects_LookingForObjects)
            {
                ParallaxScript.Instance.StopMoving();
            }
        }

        /// <summary>
        /// The movement factor is the given speedCoef times 0.2; for example, 1 gives 0.2. The raw
        /// speedCoef is passed as the final argument.
        /// </summary>
        void FlyOverScene(float speedCoef)
        {
            ParallaxScript.UsePlayerInput = false;

            const float max_offset = 180;
            const float min_offset = -5;
            const float y_half_size = 0f;

            const float min_speedCoef = 0.2f;

            float realCoef = speedCoef * min_speedCoef;

            ParallaxScript.Instance.MoveByEllipse(max_offset, min_offset, y_half_size, realCoef, speedCoef);
        }

        void InitParallax()
        {
            ParallaxScript.Init();

            Messenger.AddListener<Transform>(GameEvent.OnHintIn.ToString(), OnHighlightIn);
            Messenger.AddListener(GameEvent.OnHintOut.ToString(), OnHighlightOut);
        }

        /// <summary>
        /// Listeners are removed only if their events still exist; nothing is done when no parallax
        /// instance is present.
        /// </summary>
        protected void CleanupParallax()
        {
            if (ParallaxScript.Instance == null) return;

            if (Messenger.ContainsEvent(GameEvent.OnHintIn.ToString()))
            {
                Messenger.RemoveListener<Transform>(GameEvent.OnHintIn.ToString(), OnHighlightIn);
            }

            if (Messenger.ContainsEvent(GameEvent.OnHintOut.ToString()))
            {
                Messenger.RemoveListener(GameEvent.OnHintOut.ToString(), OnHighlightOut);
            }

            ParallaxScript.Cleanup();
        }
        #endregion // Parallax

        #region InputCalbacks Override
        /// <summary>
        /// The wrong-place sound plays only during the search, with the cursor unlocked and neither
        /// the pause nor the diary screen open.
        /// </summary>
        protected override void OnClickWrongPlace()
        {
            if (InputDispatcher.isCursorLocked) return;
            if (currentState != GameState.FindObjects_LookingForObjects) return;

            var hud = UI_HUD.current as HUD_Base;
            if (hud.isPauseOpened || hud.isDiaryOpened) return;

            AudioSourceExtended.Play(transform.position, onClickWrongPlaceSfxKey, 1, false, false, false, false);
        }

        /// <summary>
        /// Counts as a wrong place only when the click hit no object and was not over UI.
        /// </summary>
        protected override void OnClickCallback(GameObject target)
        {
            if (target != null || UICamera.isOverUI) return;
            OnClickWrongPlace();
        }
        #endregion // InputCalbacks Override

        #region SceneManager_Overrides
        /// <summary>
        /// Order matters: the quest manager and timer are initialized before objects are reset.
        /// Dictionary.Add throws if two objects share a name. An object with no matching setting
        /// receives null in init.
        /// </summary>
        protected override void InitHandler()
        {
            InitParallax();

            QuestManager.Init();
            TM_Timer.Init();

            otfDictionary = new Dictionary<string, ObjectToFind>();

            foreach (ObjectToFind otf in QuestManager.otfAll)
            {
                if (otf.onClickSprite != null)
                {
                    tk2dBaseSprite[] clickSprites = otf.onClickSprite.GetComponentsInChildren<tk2dBaseSprite>(true);
                    foreach (tk2dBaseSprite clickSprite in clickSprites)
                    {
                        clickSprite.SortingOrder = 1;
                    }
                }

                otfDictionary.Add(otf.name, otf);
                ObjectToFindSpecialSetting setting = null;
                foreach (ObjectToFindSpecialSetting otfSetting in objectsToFindSettings)
                {
                    if (otfSetting.keyName == otf.name)
                    {
                        setting = otfSetting;
                        break;
                    }
                }
                otf.init(setting);
            }

            foreach (ObjectToFind otf in QuestManager.otfAll)
            {
                otf.Reset();
            }

            List<ObjectToFind> temp = new List<ObjectToFind>();
            foreach (ObjectToFind otf in QuestManager.otfAll)
            {
                if (otf.type == OTFType.Group)
                {
                    // Only a group's first member enters the pool; CreateCurrentOTFList later adds
                    // the other members.
                    if (otf == QuestManager.GetOtfInGroup(otf.caption)[0])
                    {
                        temp.Add(otf);
                    }
                }
                else
                {
                    temp.Add(otf);
                }
            }
            _allObjectsToFindRemains = temp.ToArray();


            _isCurrentOTFActive = true;

            Messenger.AddListener<ObjectToFind>(GameEvent.ObjectToFind_OnFoundObject.ToString(), OnObjectClick);

            // The broadcast happens before this manager subscribes, so its own OnChangeQuestState
            // does not receive this initial notification.
            Messenger.Broadcast(GameEvent.QuestManager_OnChangeQuestState.ToString());
            Messenger.AddListener(GameEvent.QuestManager_OnChangeQuestState.ToString(), OnChangeQuestState);
        }

        protected override void CleanupHandler()
        {
            CleanupParallax();
            QuestManager.Cleanup();
        }

        protected override void ScenePreprocessHandler()
        {
            // Creates the focus camera from Resources before the scene is processed.
            GameObject.Instantiate(Resources.Load<GameObject>(FOCUS_CAMERA_PATH));
        }

        protected override void ScenePostprocessHandler()
        {
            if (sceneRoot != null)
                sceneRoot.GetComponent<ParallaxScript>().enabled = false;
        }

        protected override SceneType GetSceneTypeHandler()
        {
            return SceneType.FindObjects;
        }

        /// <summary>
        /// For FindObjects_LookingForObjects, args must hold a bool (setAllRemains) at index 0 and
        /// an OTFType array at index 1, as SetOTFs passes them. The HUD's AllObjectsAreFound
        /// transition calls OnSearchFinished, which ends SetOTFs.
        /// </summary>
        protected override void SetStateHandler(GameState state, System.Action[] actions = null, params object[] args)
        {
            switch (state)
            {
                case GameState.SceneStarted:
                    FlyOverScene(speedCoefOnFlyOverScene);
                    break;
                case GameState.FindObjects_LookingForObjects:
                    _lastTimeSetOTF = (bool)args[0];

                    UpdateObjectsToFind(new List<OTFType>((OTFType[])args[1]));
                    UI_HUD.current.SetState(state);
                    ResetAllObjectsStates();

                    ParallaxScript.Instance.StopMoving();
                    ParallaxScript.UsePlayerInput = true;

                    InputDispatcher.canLockCursor = true;
                    break;
                case GameState.FindObjects_AllObjectsAreFound:
                    UI_HUD.current.SetState(state, OnSearchFinished);
                    ParallaxScript.UsePlayerInput = false;

                    InputDispatcher.canLockCursor = false;
                    break;
            }
        }
        #endregion // SceneManager_Overrides

        #region SceneWorkFlow
        /// <summary>
        /// Uses the first message entry whose key matches. With no match, all three flags start
        /// true, so the coroutine ends after a single frame. Otherwise it waits for Next, Skip or
        /// Replay, then detaches the callbacks.
        /// </summary>
        protected IEnumerator ShowQMsg(string key)
        {
            var messageData = GameObject.FindObjectOfType<MessagesDataBase>().questMessages;

            Message_Quest message = null;
            MessageData_Quest mdb = null;

            var messageNextBtn = false;
            var messageSkipBtn = false;
            var messageReplayBtn = false;

            foreach (var item in messageData)
            {
                if (item.key == key)
                {
                    mdb = item.message;
                    break;
                }
            }
            if (mdb != null)
            {
                message = UI_HUD.current.ShowMessageQuest(mdb);
                message.onNext = delegate
                {
                    messageNextBtn = true;
                };
                message.onSkip = delegate
                {
                    messageSkipBtn = true;
                };
                message.onReplay = delegate
                {
                    messageReplayBtn = true;
                };

            }
            else
            {
                messageNextBtn = true;
                messageSkipBtn = true;
                messageReplayBtn = true;
            }

            while (!messageNextBtn && !messageSkipBtn && !messageReplayBtn)
                yield return null;

            if (message != null)
            {
                message.onNext = null;
                message.onSkip = null;
                message.onReplay = null;
            }
            yield return null;
        }

        /// <summary>
        /// The one-shot delegate is set after the state switch. The loop ends only when
        /// OnSearchFinished invokes it.
        /// </summary>
        protected IEnumerator SetOTFs(bool setAllRemains, params OTFType[] types)
        {
            bool allObjectsFound = false;
            SceneManager.SetState(GameState.FindObjects_LookingForObjects, null, setAllRemains, types);

            onSearchFinishedDelegate = delegate 
            {
                allObjectsFound = true;
            };

            while (!allObjectsFound) yield return null;
        }

        protected override IEnumerator SceneWorkFlow()
        {
            yield return StartCoroutine(ShowQMsg("Start"));
            yield return StartCoroutine(SetOTFs(true, OTFType.Default));
            yield return StartCoroutine(ShowQMsg("Found"));
        }
        #endregion // SceneWorkFlow

        #region TechnicalMode
        protected override bool ShowSkipButton_Technical()
        {
            return _currentState == GameState.FindObjects_LookingForObjects;
        }

        /// <summary>
        /// An open pause screen or diary is closed first, with this method passed again as the
        /// close callback. Otherwise every current target, group members included, receives
        /// OnClick.
        /// </summary>
        protected override void OnSkip_Technical()
        {
            var hud = UI_HUD.current as HUD_Base;
            if (hud.isPauseOpened) { hud.ClosePause(OnSkip_Technical); return; }
            if (hud.isDiaryOpened) { hud.CloseDiary(OnSkip_Technical); return; }

            foreach (ObjectToFind otf in _currentObjectsToFind)
            {
                otf.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            }
        }
        #endregion // TechnicalMode
    }
}
