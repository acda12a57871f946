/*
 * Runs the final choice scene, where the player finds the objects listed by TurnQuest entries and
 * completing one entry's set moves the quest to that entry's outState, which GoodOrEvil then reads
 * as a good, evil or neutral side. SceneWorkFlow runs the stages in order: an opening message, a
 * first find round that ends when goodStates[0] or evilStates[0] passes, a side info message, a
 * second round with captions of the other side's turn quest replaced, then the Ending state and
 * closing messages. Entering Ending fans out to the nested ShowOnEnd, HideOnEnd, AnimateOnEnd,
 * PlayParticlesOnEnd and Bird helpers, which run their timed steps through Waiter callbacks, and
 * fires onSceneEndingComplete after the longest shown fade plus waitTimeAfterEnd. _nextState
 * carries a pending quest change from OnObjectClick to ToNextState, and each TurnQuest's objects
 * array is filled from objectNames by InitHandler.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

using UnityEngine;

using Game;

namespace Game
{
    public class SceneManager_Final : SceneManager_FindObjects
    {
        /// <summary>
        /// Pairs a quest state that must pass with named objects to find; once every one of them is
        /// found the quest moves to outState.
        /// </summary>
        [System.Serializable]
        public class TurnQuest
        {
            [QuestState]
            public TM_QuestStateData inState;
            [QuestState]
            public TM_QuestStateData outState;

            [OTFOnScene]
            public string[] objectNames;
            /// <summary>
            /// Filled at init in the order the objects appear in QuestManager.otfAll, not in
            /// objectNames order; slots stay null for names with no registered match.
            /// </summary>
            public ObjectToFind[] objects;
        }

        /// <summary>
        /// Objects that fade in when the Ending state begins and inState passes; the scene
        /// preprocess hides them and the postprocess snaps them fully visible.
        /// </summary>
        [System.Serializable]
        public class ShowOnEnd
        {
            [QuestState]
            public TM_QuestStateData inState;
            public float delay = 0.01f;
            public float fadeTime = 0.01f;
            public GameObject[] objects = new GameObject[] { };

            public System.Action onComplete = null;

            /// <summary>
            /// Per-tick step that sets every object's alpha to timePassed/fadeTime clamped to 0..1,
            /// e.g. fadeTime 0.5 at timePassed 0.2 gives 0.4. It returns true while at least one
            /// object is still below 1.
            /// </summary>
            bool OnTweenAlphaIter(Waiter.TimeInfo ti)
            {
                int complete = 0;
                foreach (GameObject obj in objects)
                {
                    obj.SetAlpha(Mathf.Clamp01(ti.timePassed / fadeTime));

                    if (obj.GetAlpha() == 1)
                        complete++;

                }
                return complete < objects.Length;
            }

            /// <summary>
            /// The duration is fadeTime scaled by the first object's current alpha, e.g. fadeTime
            /// 0.5 with alpha 0.4 gives 0.2. objects must hold at least one element because
            /// objects[0] is read and keys the wait.
            /// </summary>
            void ShowDelayed()
            {
                Waiter.RunWithCondition(objects[0], "WaitForFadingIn",
                    fadeTime * objects[0].GetAlpha(), GameManager.Time, GameManager.DeltaTime,
                    OnTweenAlphaIter, OnComplete);
            }

            void OnComplete()
            {
                if (onComplete != null)
                    onComplete();
            }

            /// <summary>
            /// Hands ShowDelayed to Waiter.Run as its final callback with delay as the duration, on
            /// GameManager.Time rather than the gameplay clock Bird uses.
            /// </summary>
            public void Show()
            {
                Waiter.Run(objects[0], "WaitForDelayedShow",
                    delay, GameManager.Time, GameManager.DeltaTime, 
                    null, ShowDelayed);
            }

            /// <summary>
            /// Sets alpha directly with no wait; the scene pre- and postprocess handlers use these
            /// two methods to place the start and end looks.
            /// </summary>
            public void ShowImmediate()
            {
                foreach (GameObject obj in objects)
                    obj.SetAlpha(1);
            }
            public void HideImmediate()
            {
                foreach (GameObject obj in objects)
                    obj.SetAlpha(0);
            }
        }

        /// <summary>
        /// Mirror of ShowOnEnd for objects that fade out at Ending; preprocess leaves them fully
        /// visible and postprocess sets them to alpha 0.
        /// </summary>
        [System.Serializable]
        public class HideOnEnd
        {
            [QuestState]
            public TM_QuestStateData inState;
            public float delay = 0.01f;
            public float fadeTime = 0.01f;
            public GameObject[] objects = new GameObject[] { };

            public System.Action onComplete = null;

            /// <summary>
            /// Alpha falls as 1 - timePassed/fadeTime clamped, e.g. fadeTime 0.5 at timePassed 0.1
            /// gives 0.8; returns true until every object reaches exactly 0.
            /// </summary>
            bool OnTweenAlphaIter(Waiter.TimeInfo ti)
            {
                int complete = 0;
                foreach (GameObject obj in objects)
                {
                    obj.SetAlpha(Mathf.Clamp01(1 - ti.timePassed / fadeTime));

                    if (obj.GetAlpha() == 0)
                        complete++;

                }
                return complete < objects.Length;
            }

            /// <summary>
            /// Duration is fadeTime times the first object's alpha, so a fully opaque first object
            /// waits the whole fadeTime.
            /// </summary>
            void HideDelayed()
            {
                Waiter.RunWithCondition(objects[0], "WaitForFadingOut",
                  fadeTime * objects[0].GetAlpha(), GameManager.Time, GameManager.DeltaTime,
                  OnTweenAlphaIter, OnComplete);
            }

            void OnComplete()
            {
                if (onComplete != null)
                    onComplete();
            }

            public void Hide()
            {
                Waiter.Run(objects[0], "WaitForDelayedHide",
                    delay, GameManager.Time, GameManager.DeltaTime,
                    null, HideDelayed);
            }

            public void ShowImmediate()
            {
                foreach (GameObject obj in objects)
                    obj.SetAlpha(1);
            }
            public void HideImmediate()
            {
                foreach (GameObject obj in objects)
                    obj.SetAlpha(0);
            }
        }

        /// <summary>
        /// Animation started at Ending for every entry, with no quest check; activeOnAwake sets
        /// whether its GameObject is active before then.
        /// </summary>
        [System.Serializable]
        public class AnimateOnEnd
        {
            public bool activeOnAwake = false;
            public float delay = 0.01f;
            public float playTime = 0;
            public Animation anim = null;
            public AnimationClip clip = null;

            void StopDelayed()
            {
                anim.Stop();
            }

            /// <summary>
            /// Plays clip by name; with playTime 0 or less no stop is scheduled.
            /// </summary>
            void PlayDelayed()
            {
                anim.Play(clip.name);
                if (playTime > 0)
                    Waiter.Run(anim.gameObject, "WaitForDelayedStopAnim",
                                        playTime, GameManager.Time, GameManager.DeltaTime, null, StopDelayed);
            }

            /// <summary>
            /// A delay of 0 or less plays at once instead of going through Waiter.
            /// </summary>
            public void Play()
            {
                if (delay > 0)
                    Waiter.Run(anim.gameObject, "WaitForDelayedPlayAnim",
                                        delay, GameManager.Time, GameManager.DeltaTime, null, PlayDelayed);
                else
                    PlayDelayed();
            }
        }

        /// <summary>
        /// Particle burst with a sound, started at Ending for every entry with no quest check.
        /// </summary>
        [System.Serializable]
        public class PlayParticlesOnEnd
        {
            public float delay = 0.01f;
            public float playTime = 1;
            public ParticleSystem pSystem = null;

            [AudioKeySelector("")]
            public string clipSfxKey = string.Empty;

            void StopDelayed()
            {
                pSystem.Stop();
            }

            /// <summary>
            /// playTime of 0 or less skips the whole burst, sound included; otherwise the sound
            /// plays at the particle system's position and StopDelayed is handed to Waiter with
            /// playTime as the duration.
            /// </summary>
            void PlayDelayed()
            {
                if (playTime <= 0)
                    return;

                AudioSourceExtended.Play(pSystem.transform.position, clipSfxKey, 1, false, false, true, false);
                pSystem.Play();
                Waiter.Run(pSystem.gameObject, "WaitForDelayedStopParticles",
                                    playTime, GameManager.Time, GameManager.DeltaTime, null, StopDelayed);
            }

            public void Play()
            {
                if (delay > 0)
                    Waiter.Run(pSystem.gameObject, "WaitForDelayedPlayParticles",
                                        delay, GameManager.Time, GameManager.DeltaTime, null, PlayDelayed);
                else
                    PlayDelayed();
            }
        }

        /// <summary>
        /// Object made invisible during scene preprocess that fades in and plays clip after delay,
        /// then fades out at Ending, all on the gameplay clock.
        /// </summary>
        [System.Serializable]
        public class Bird
        {
            public float delay = 0.01f;
            public GameObject go;
            public Animation anim = null;
            public AnimationClip clip = null;

            /// <summary>
            /// Set only by ShowDelayed and read by OnFadeOutFinished, so Hide expects the bird to
            /// have been shown first.
            /// </summary>
            Custom.AnimationExt animExt = null;

            public float fadeTime = 0.01f;

            void OnFadeOutFinished(GameObject obj)
            {
                animExt.Stop();
            }

            public void Init()
            {
                go.SetAlpha(0);
            }

            /// <summary>
            /// Fades to alpha 1 over fadeTime and plays clip through the AnimationExt of anim's
            /// GameObject, stopping other clips there.
            /// </summary>
            void ShowDelayed()
            {
                go.TweenAlpha(1, fadeTime);
                animExt = Custom.AnimationExt.Get(anim.gameObject);
                animExt.Play(0, Custom.AnimationExt.Mode.StopOthers, clip,
                    Custom.AnimationExt.Direction.Forward, null, null,
                    GameManager.GameplayTime, GameManager.GameplayDeltaTime);
            }

            public void Show()
            {
                // The instance ID in the wait name gives each bird object its own wait key.
                Waiter.Run(go, "WaitingForBirdDelay_#" + go.GetInstanceID(), delay, GameManager.GameplayTime, GameManager.GameplayDeltaTime, null, ShowDelayed);
            }

            /// <summary>
            /// The animation stops only after the fade to 0 finishes, through OnFadeOutFinished.
            /// </summary>
            public void Hide()
            {
                go.TweenAlpha(0, fadeTime, 0, OnFadeOutFinished);
            }
        }

        /// <summary>
        /// Index 0 of goodStates and evilStates marks the first choice and index 1 the second;
        /// SceneWorkFlow and UpdateOTFs read both indexes, so each array needs at least two
        /// entries, while GoodOrEvil tests every entry.
        /// </summary>
        [Header("Quest states")]
        [QuestState]
        public TM_QuestStateData[] goodStates;
        [QuestState]
        public TM_QuestStateData[] evilStates;

        public TurnQuest[] turnQuest;

        public Transform focusOnEndingGood = null;
        public Transform focusOnEndingEvil = null;

        /// <summary>
        /// Raised by OnEndingComplete when the Ending wait ends; Ending adds a handler to learn
        /// when to resume.
        /// </summary>
        public System.Action onSceneEndingComplete = null;
        /// <summary>
        /// Gameplay-time pause between the click that completes a turn quest and ToNextState.
        /// </summary>
        public float nextStateDelay = 0.5f;
        /// <summary>
        /// Extra wait added after the longest ShowOnEnd delay plus fade before the ending counts as
        /// complete.
        /// </summary>
        public float waitTimeAfterEnd = 2;
        public ShowOnEnd[] showOnEnd = new ShowOnEnd[] { };
        public HideOnEnd[] hideOnEnd = new HideOnEnd[] { };
        public AnimateOnEnd[] animateOnEnd = new AnimateOnEnd[] { };
        public PlayParticlesOnEnd[] particlesOnEnd = new PlayParticlesOnEnd[] { };
        public Bird[] birds = new Bird[] { };
        /// <summary>
        /// Non-empty while a quest change is pending; OnObjectClick skips turn-quest checks then,
        /// and ToNextState clears it.
        /// </summary>
        string _nextState = string.Empty;
        /// <summary>
        /// Message last chosen by ShowSideInfoMessage, kept so HideSideInfoMessage can find and
        /// close its HUD window.
        /// </summary>
        MessageData _lastSideInfoMessageData;

        /// <summary>
        /// Builds extra find targets from every TurnQuest whose inState passes. A group entry
        /// contributes only its group's first member, once even when several turn quests name the
        /// same group, while plain entries are added with no duplicate check.
        /// </summary>
        List<ObjectToFind> GetQuestObjects()
        {
            List<ObjectToFind> list = new List<ObjectToFind>();

            foreach (var tq in turnQuest)
            {
                if (!QuestManager.TestQuest(tq.inState.value))
                    continue;

                foreach (var obj in tq.objects)
                {
                    if (obj.type == OTFType.Group)
                    {
                        ObjectToFind otf = QuestManager.GetOtfInGroup(obj.caption)[0];
                        if (list.Contains(otf))
                            continue;
                        list.Add(otf);
                    }
                    else
                    {
                        list.Add(obj);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Collects trigger objects whose settings have a condition passing both the interval and
        /// quest checks. The loop breaks at the first such condition even when keyName is absent
        /// from otfDictionary, so each settings entry adds at most one object.
        /// </summary>
        List<ObjectToFind> GetTriggerObjects()
        {
            int gpStateInterval = TM_Timer.self.gameplayInterval;
            List<ObjectToFind> list = new List<ObjectToFind>();

            foreach (var settings in objectsToFindSettings)
            {
                if (!settings.isTriggerObject)
                {
                    continue;
                }

                foreach (var condition in settings.enabledCondition)
                {
                    if (ObjectToFind.CheckInterval(condition) && ObjectToFind.CheckQuest(condition))
                    {
                        ObjectToFind otf = null;
                        if (otfDictionary.TryGetValue(settings.keyName, out otf))
                        {
                            list.Add(otf);
                        }
                        break;
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Extends the base list with quest and trigger objects and updates targetCount before
        /// calling the base, so the base works on the extended array.
        /// </summary>
        protected override void CreateListOfOTF(List<OTFType> availableTypes)
        {
            List<ObjectToFind> otfList = new List<ObjectToFind>(_currentObjectsToFind_base);
            otfList.AddRange(GetQuestObjects());
            otfList.AddRange(GetTriggerObjects());
            _currentObjectsToFind_base = otfList.ToArray();
            targetCount = _currentObjectsToFind_base.Length;

            base.CreateListOfOTF(availableTypes);
        }

        /// <summary>
        /// Turns off player input to the parallax and moves it to the target at
        /// speedCoefOnHighlight; FocusStop turns input back on.
        /// </summary>
        void FocusOnEnding(Transform focusOnEnding)
        {
            ParallaxScript.UsePlayerInput = false;
            ParallaxScript.Instance.MoveToTarget(focusOnEnding, speedCoefOnHighlight);
        }

        void FocusStop()
        {
            ParallaxScript.UsePlayerInput = true;
        }

        /// <summary>
        /// The found-object sound plays on every click; while a transition is pending the click
        /// only reaches the HUD.
        /// </summary>
        protected override void OnObjectClick(ObjectToFind clickedObject)
        {
            AudioSourceExtended.Play(transform.position, onFoundObjectSfxKey);

            if (!string.IsNullOrEmpty(_nextState))
            {
                (UI_HUD.current as HUD_Final).OnObjectToFindClick(clickedObject);
                return;
            }
            HideSideInfoMessage();

            // Takes the first turn quest whose inState passes and whose objects are all found,
            // where a group counts only when each member is found. E.g. object A plus group G of
            // G1 and G2, with A and G1 found but not G2, gives allFound false.
            foreach (var tq in turnQuest)
            {
                if (!QuestManager.TestQuest(tq.inState.value))
                    continue;

                bool allFound = true;

                foreach (var obj in tq.objects)
                {
                    if (obj.type == OTFType.Group)
                    {
                        foreach (var member in QuestManager.GetOtfInGroup(obj.caption))
                        {
                            if (!member.isFound)
                            {
                                allFound = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (!obj.isFound)
                        {
                            allFound = false;
                            break;
                        }
                    }
                }

                if (allFound)
                {
                    _nextState = tq.outState.value;
                    break;
                }
            }

            // The quest change waits nextStateDelay on the gameplay clock, and _nextState stays
            // set meanwhile, blocking further turn-quest checks.
            if (!string.IsNullOrEmpty(_nextState))
            {
                Waiter.Run(gameObject, "ToNextState", nextStateDelay,
                    GameManager.GameplayTime, GameManager.GameplayDeltaTime,
                    null, ToNextState);
            }

            (UI_HUD.current as HUD_Final).OnObjectToFindClick(clickedObject);
        }

        /// <summary>
        /// Applies the pending state then clears it, which lets OnObjectClick test turn quests
        /// again.
        /// </summary>
        public void ToNextState()
        {
            ChangeQuestState(_nextState);
            _nextState = string.Empty;
        }

        protected override void OnChangeQuestState()
        {
            base.OnChangeQuestState();
        }

        /// <summary>
        /// Empty override, so calls such as the one in UpdateOTFs leave object states as they are.
        /// </summary>
        public override void ResetAllObjectsStates()
        {
        }

        void OnEndingComplete()
        {
            if (onSceneEndingComplete != null)
                onSceneEndingComplete();
        }

        /// <summary>
        /// Good states are tested before evil ones, so Good wins if states from both lists pass;
        /// Neutral when none passes.
        /// </summary>
        public ChosenSide GoodOrEvil()
        {
            foreach (var goodState in goodStates)
            {
                if (QuestManager.TestQuest(goodState.value))
                    return ChosenSide.Good;
            }

            foreach (var evilState in evilStates)
            {
                if (QuestManager.TestQuest(evilState.value))
                    return ChosenSide.Evil;
            }

            return ChosenSide.Neutral;
        }

        /// <summary>
        /// Classifies a state name by plain string comparison with the configured values, without
        /// asking QuestManager whether it passes.
        /// </summary>
        public ChosenSide GoodOrEvil(string quest)
        {
            foreach (var goodState in goodStates)
            {
                if (quest.Equals(goodState.value))
                    return ChosenSide.Good;
            }

            foreach (var evilState in evilStates)
            {
                if (quest.Equals(evilState.value))
                    return ChosenSide.Evil;
            }

            return ChosenSide.Neutral;
        }


        /// <summary>
        /// Once a side is chosen every name gets that side. Before that, the first turn quest
        /// listing the name decides, by the side its outState belongs to; unlisted names are
        /// Neutral.
        /// </summary>
        public ChosenSide IsGoodOrEvilObject(string name)
        {
            ChosenSide side = GoodOrEvil();

            if (side == ChosenSide.Good || side == ChosenSide.Evil)
                return side;

            foreach (var tq in turnQuest)
            {
                foreach (var objName in tq.objectNames)
                {
                    if (objName.Equals(name))
                        return GoodOrEvil(tq.outState.value);
                }
            }

            return ChosenSide.Neutral;
        }

        /// <summary>
        /// Records the current side in the profile and looks for the message whose key is the
        /// side's name among invChoiceMessages of the MessagesDataBase found in the scene.
        /// </summary>
        public void ShowSideInfoMessage()
        {
            var side = GoodOrEvil();
            ProfileManager.ChosenSide = side;
            var sideStr = string.Empty;
            switch (side)
            {
                case ChosenSide.Evil:
                    sideStr = "Evil";
                    break;
                case ChosenSide.Good:
                    sideStr = "Good";
                    break;
                default:
                    sideStr = "Neutral";
                    break;
            }

            var msgs = UnityEngine.Object.FindObjectOfType<MessagesDataBase>().invChoiceMessages;
            // If no key matches, _lastSideInfoMessageData keeps whatever it held before.
            foreach (var msg in msgs)
            {
                if (sideStr == msg.key)
                {
                    _lastSideInfoMessageData = msg.message;
                    break;
                }
            }

            // The HUD is asked to show the message only when no inventory-choice message of that
            // category is already open.
            var message = _lastSideInfoMessageData == null ? null :
                 GUIManager.GetHUDsMessage<Message_InventoryChoice>(_lastSideInfoMessageData.GetMessageCategory());

             if (message == null || !message.isOpened)
                 (UI_HUD.current as HUD_Final).ShowMessageSideInfo(_lastSideInfoMessageData);
        }

        /// <summary>
        /// Closes the open side message if there is one and forgets the data, so a second call
        /// returns at once.
        /// </summary>
        public void HideSideInfoMessage()
        {
            if (_lastSideInfoMessageData == null)
                return;

            var message = _lastSideInfoMessageData == null ? null :
                 GUIManager.GetHUDsMessage<Message_InventoryChoice>(_lastSideInfoMessageData.GetMessageCategory());

            if (message != null && message.isOpened)
                 message.Close();
            _lastSideInfoMessageData = null;
        }

        /// <summary>
        /// Resolves each turn quest's objectNames to registered objects after the base init. The
        /// outer loop walks QuestManager.otfAll, so slot order follows registration order, and it
        /// stops once every slot is filled; names X, Y with Y registered before X give objects [Y,
        /// X].
        /// </summary>
        protected override void InitHandler()
        {
            base.InitHandler();

            foreach (var tq in turnQuest)
            {
                tq.objects = new ObjectToFind[tq.objectNames.Length];

                int index = 0;

                foreach (var registered in QuestManager.otfAll)
                {
                    foreach (var objectName in tq.objectNames)
                    {
                        if (registered.name == objectName)
                        {
                            tq.objects[index++] = registered;
                            break;
                        }
                    }

                    if (index == tq.objectNames.Length)
                        break;
                }
            }
        }

        protected override void CleanupHandler()
        {
            base.CleanupHandler();
        }

        /// <summary>
        /// Sets the starting look: end-shown objects hidden, end-hidden objects shown, animated
        /// objects active per activeOnAwake, and birds made invisible then started on their delayed
        /// fade-in.
        /// </summary>
        protected override void ScenePreprocessHandler()
        {
            base.ScenePreprocessHandler();

            foreach (var show in showOnEnd)
                show.HideImmediate();

            foreach (var hide in hideOnEnd)
                hide.ShowImmediate();

            foreach (var anim in animateOnEnd)
            {
                if (anim.anim.gameObject.activeSelf != anim.activeOnAwake)
                    anim.anim.gameObject.SetActive(anim.activeOnAwake);
            }

            foreach (var b in birds)
            {
                b.Init();
                b.Show();
            }
        }

        /// <summary>
        /// Snaps to the end look with no fades.
        /// </summary>
        protected override void ScenePostprocessHandler()
        {
            base.ScenePostprocessHandler();

            foreach (var show in showOnEnd)
                show.ShowImmediate();

            foreach (var hide in hideOnEnd)
                hide.HideImmediate();
        }

        protected override SceneType GetSceneTypeHandler()
        {
            return SceneType.Final;
        }

        protected override void SetStateHandler(GameState state, System.Action[] actions, object[] args)
        {
            base.SetStateHandler(state, actions, args);

            switch (state)
            {
                // Only ShowOnEnd entries whose inState passes count toward maxDelay, their largest
                // delay plus fadeTime. E.g. entries of 0.5+1 and 0.2+2 give 2.2, and with
                // waitTimeAfterEnd 2 OnEndingComplete is scheduled after 4.3 on GameManager.Time.
                case GameState.Ending:
                    float maxDelay = 0;
                    for (var i = 0 ; i < showOnEnd.Length; i++)
                    {
                        ShowOnEnd show = showOnEnd[i];

                        if (!QuestManager.TestQuest(show.inState.value))
                            continue;

                        show.Show();
                        if (maxDelay < show.delay + show.fadeTime)
                            maxDelay = show.delay + show.fadeTime;
                    }

                    for (var i = 0 ; i < hideOnEnd.Length; i++)
                    {
                        HideOnEnd hide = hideOnEnd[i];

                        if (!QuestManager.TestQuest(hide.inState.value))
                            continue;

                        hide.Hide();
                    }

                    // Every animation and particle entry runs without a quest check, and animated
                    // objects not active on awake are activated first.
                    for (var i = 0 ; i < animateOnEnd.Length; i++)
                    {
                        AnimateOnEnd anim = animateOnEnd[i];
                        if (!anim.activeOnAwake)
                            anim.anim.gameObject.SetActive(true);
                        anim.Play();
                    }

                    for (var i = 0 ; i < particlesOnEnd.Length; i++)
                    {
                        particlesOnEnd[i].Play();
                    }

                    foreach (var b in birds)
                    {
                        b.Hide();
                    }

                    Waiter.Run(gameObject, "WaitForEndingComplete",
                        maxDelay + waitTimeAfterEnd + 0.1f, GameManager.Time, GameManager.DeltaTime,
                        null, OnEndingComplete);

                    // Any side other than Good, Neutral included, focuses on focusOnEndingEvil.
                    FocusOnEnding(GoodOrEvil() == ChosenSide.Good ? focusOnEndingGood : focusOnEndingEvil);
                    break;
                case GameState.FindObjects_LookingForObjects:
                    break;
            }
        }

        /// <summary>
        /// Sets Ending, then adds a handler to onSceneEndingComplete and waits frame by frame until
        /// it fires; this relies on OnEndingComplete running after SetState returns.
        /// </summary>
        IEnumerator Ending()
        {
            bool endingComplete = false;
            SceneManager.SetState(GameState.Ending, null, null);
            onSceneEndingComplete += () => { endingComplete = true; };
            while (!endingComplete)
                yield return null;
        }

        /// <summary>
        /// Skipped once the "FinalDecision" help has been shown. The help is placed 8 units above
        /// the grid position, clicks call CloseCurrentHelp, and the game pause is switched on in
        /// the first callback and off in the second, which also ends the wait and removes the click
        /// handler.
        /// </summary>
        IEnumerator ShowFinalDecisionHelp()
        {
            if (SceneManager.HelpIsShown("FinalDecision"))
                yield break;

            InputDispatcher.instance.onClickCallback += CloseHelpOnClick;

            bool helpShown = false;

            Vector3 pos =  (UI_HUD.current as HUD_FindObjects).GridFindPosition() + Vector3.up * 8;

            SetHelpPosition("FinalDecision", pos);
            ShowHelps(new string[] { "FinalDecision" }, true, 1, () =>
            {
                GamePause.SetActive(true);
            }, () =>
            {
                GamePause.SetActive(false);
                helpShown = true;
            });

            while (!helpShown)
                yield return null;

            InputDispatcher.instance.onClickCallback -= CloseHelpOnClick;
        }

        void CloseHelpOnClick(GameObject target)
        {
            CloseCurrentHelp();
        }

        /// <summary>
        /// Enters the looking state with the given types and setAllRemains, shows the help, then
        /// checks each frame whether any of quests passes, starting a frame after the help
        /// finishes.
        /// </summary>
        protected IEnumerator InitialSetOTFs(bool setAllRemains, OTFType[] types, string[] quests)
        {
            bool stopWait = false;

            SceneManager.SetState(GameState.FindObjects_LookingForObjects, null, setAllRemains, types);

            yield return StartCoroutine(ShowFinalDecisionHelp());

            while (!stopWait)
            {
                yield return null;
                foreach (var q in quests)
                {
                    if (QuestManager.TestQuest(q))
                    {
                        stopWait = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the objects of the turn quest leading to the side not chosen: evilStates[0]
        /// passing selects the one whose outState is goodStates[0], and the reverse. list is read
        /// without a null check, so one of the two states must pass, which the first find round
        /// ensures.
        /// </summary>
        protected IEnumerator UpdateOTFs(bool setAllRemains, OTFType[] types, string[] quests)
        {
            bool stopWait = false;

            ObjectToFind[] list = null;

            if (QuestManager.TestQuest(evilStates[0].value))
            {
                foreach (var tq in turnQuest)
                {
                    if (tq.outState.value == goodStates[0].value)
                    {
                        list = tq.objects;
                        break;
                    }
                }
            }
            else if (QuestManager.TestQuest(goodStates[0].value))
            {
                foreach (var tq in turnQuest)
                {
                    if (tq.outState.value == evilStates[0].value)
                    {
                        list = tq.objects;
                        break;
                    }
                }
            }

            // Rebuilds the find list, then pairs old and new captions by index when both lists are
            // equally long; otherwise every caption is replaced.
            UpdateObjectsToFind(new List<OTFType>(types));
            ResetAllObjectsStates();

            var currentOTFs = GetCurrentObjectsToFind_Base();

            if (list.Length == currentOTFs.Length)
                for (var i = 0 ; i < list.Length && i < currentOTFs.Length; i++)
                {
                    (UI_HUD.current as HUD_Final).ReplaceCaption(list[i], currentOTFs[i]);
                }
            else
            {
                (UI_HUD.current as HUD_Final).ReplaceAllCaptions(currentOTFs);
            }

            while (!stopWait)
            {
                yield return null;
                foreach (var q in quests)
                {
                    if (QuestManager.TestQuest(q))
                    {
                        stopWait = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the scene stages in order, each awaiting the last: start message, first choice,
        /// side message, second round, all found, side-specific end message, ending effects, final
        /// message. A Neutral side gets no end or final message.
        /// </summary>
        protected override IEnumerator SceneWorkFlow()
        {
            yield return StartCoroutine(ShowQMsg("Start"));

            yield return StartCoroutine(InitialSetOTFs(false, new OTFType[] { 
                OTFType.Item }, new [] { goodStates[0].value, evilStates[0].value }));

            ShowSideInfoMessage();

            yield return StartCoroutine(UpdateOTFs(false, new OTFType[] {
                    OTFType.Item }, new[] { goodStates[1].value, evilStates[1].value }));

            SceneManager.SetState(GameState.FindObjects_AllObjectsAreFound, null, null);

            switch (GoodOrEvil())
            {
                case ChosenSide.Evil:
                    yield return StartCoroutine(ShowQMsg("EndForEvil"));
                    break;
                case ChosenSide.Good:
                    yield return StartCoroutine(ShowQMsg("EndForGood"));
                    break;
            }

            yield return StartCoroutine(Ending());

            switch (GoodOrEvil())
            {
                case ChosenSide.Evil:
                    yield return StartCoroutine(ShowQMsg("FinalMessageEvil"));
                    break;
                case ChosenSide.Good:
                    yield return StartCoroutine(ShowQMsg("FinalMessageGood"));
                    break;
            }
        }
    }
}
