/*
 * Runs a past-changing scene: the player finds objects in the past, then applies an inventory item
 * to change an outcome, and finally an ending plays. SceneWorkFlow chains coroutines in a fixed
 * order: an opening message, plot cards, a jump to the past, an object search, an item choice, and
 * a return to the present. That round runs twice, then the ending follows. SetStateHandler reacts
 * to each game state by driving the HUD, the time-effect camera, the parallax focus and the
 * end-of-scene show/hide/animate/particle groups. The coroutines poll flags set through
 * onAdventureComplete and onSceneEndingComplete. InitHandler adds the event listeners and
 * CleanupHandler removes them.
 */
using UnityEngine;
using System.Collections;
using System;
using Custom;
using TalviTra;
using System.Collections.Generic;	

namespace Game
{
	public class SceneManager_PastChanging : SceneManager_FindObjects
	{
		/// <summary>
		/// Pairs a quest state with a transform; FocusObjectOnTransition uses the first entry whose
		/// state value equals the current quest value.
		/// </summary>
		[Serializable]
		public class FocusOnTransition
		{
			[QuestState]
			public TM_QuestStateData questState;
			public Transform obj;
		}
		
		
		/// <summary>
		/// A group of objects faded from alpha 0 to 1 at the ending; every Waiter call is keyed on
		/// objects[0], so Show needs a non-empty array.
		/// </summary>
		[Serializable]
		public class ShowOnEnd
		{
			public float delay = 0.01f;
			public float fadeTime = 0.01f;
			public GameObject[] objects = new GameObject[]{};
			public Action onComplete = null;
			
			/// <summary>
			/// Per-tick fade step that sets each object's alpha to timePassed / fadeTime clamped to
			/// [0, 1], e.g. fadeTime 0.5 at 0.25 s gives 0.5. It returns false only once every
			/// object reports alpha 1, which the clamp produces as soon as timePassed reaches
			/// fadeTime.
			/// </summary>
			private bool OnTweenAlphaIter(Waiter.TimeInfo ti)
			{
				var numObjectsComplete = 0;
				foreach(var obj in objects)
				{
					obj.SetAlpha(Mathf.Clamp01(ti.timePassed / fadeTime));
					if(obj.GetAlpha() == 1f)
						numObjectsComplete += 1;
				}
				
				return numObjectsComplete < objects.Length;				
			}
			
			private void ShowDelayed()
			{
				// Runs on the gameplay clock, so the fade follows gameplay time; OnComplete fires
				// when the condition stops.
				Waiter.RunWithCondition(objects[0], "WaitForFadingIn", fadeTime, GameManager.GameplayTime, GameManager.GameplayDeltaTime, OnTweenAlphaIter, OnComplete);
			}
			
			private void OnComplete()
			{
				if(onComplete != null)
					onComplete();
			}
			
			/// <summary>
			/// A positive delay defers the fade through Waiter.Run; zero or a negative delay starts
			/// it at once.
			/// </summary>
			public void Show()
			{
				if(delay > 0)
				{
					Waiter.Run(objects[0], "WaitForDelayedShow", delay, GameManager.GameplayTime, GameManager.GameplayDeltaTime, null, ShowDelayed);
				}
				else
				{
					ShowDelayed();
				}
			}
			
			/// <summary>
			/// Snaps alpha with no timing; the scene pre- and post-process handlers use this and
			/// HideImmediate to set start and final states.
			/// </summary>
			public void ShowImmediate()
			{
				foreach(var obj in objects)
					obj.SetAlpha(1f);
			}
			
			public void HideImmediate()
			{
				foreach(var obj in objects)
					obj.SetAlpha(0f);				
			}
		}
		
		/// <summary>
		/// Mirror of ShowOnEnd that fades its objects from alpha 1 down to 0 at the ending.
		/// </summary>
		[Serializable]
		public class HideOnEnd
		{
			public float delay = 0.01f;
			public float fadeTime = 0.01f;
			public GameObject[] objects = new GameObject[]{};
			public Action onComplete = null;
			
			private bool OnTweenAlphaIter(Waiter.TimeInfo ti)
			{
				var numObjectsComplete = 0;
				foreach(var obj in objects)
				{
					// Alpha is 1 - timePassed / fadeTime clamped, e.g. fadeTime 2 at 0.5 s gives
					// 0.75; an object counts as done at exactly 0.
					obj.SetAlpha(Mathf.Clamp01(1f - ti.timePassed / fadeTime));
					if(obj.GetAlpha() == 0f)
						numObjectsComplete += 1;
				}
				
				return numObjectsComplete < objects.Length;				
			}
			
			private void HideDelayed()
			{
				Waiter.RunWithCondition(objects[0], "WaitForFadingOut", fadeTime, GameManager.GameplayTime, GameManager.GameplayDeltaTime, OnTweenAlphaIter, OnComplete);
			}
			
			private void OnComplete()
			{
				if(onComplete != null)
					onComplete();
			}
			
			public void Hide()
			{
				if(delay > 0)
				{
					Waiter.Run(objects[0], "WaitForDelayedHide", delay, GameManager.GameplayTime, GameManager.GameplayDeltaTime, null, HideDelayed);
				}
				else
				{
					HideDelayed();
				}
			}
			
			
			
			public void ShowImmediate()
			{
				foreach(var obj in objects)
					obj.SetAlpha(1f);
			}
			
			public void HideImmediate()
			{
				foreach(var obj in objects)
					obj.SetAlpha(0f);				
			}
		}
		
		/// <summary>
		/// Plays one clip on an Animation after a delay; activeOnAwake sets the object's active
		/// state in preprocessing, and at the ending an inactive object is activated before Play.
		/// </summary>
		[Serializable]
		public class AnimateOnEnd
		{
			public bool activeOnAwake = false;
			public float delay = 0.01f;
			public float playTime = 0;
			public Animation anim;
			public AnimationClip clip;
			
			private void StopDelayed()
			{
				anim.Stop();
			}
			
			private void PlayDelayed()
			{
				anim.Play(clip.name);
				// With playTime zero or less, the Animation is never stopped here and keeps
				// playing.
				if(playTime > 0)
				{
					Waiter.Run(anim.gameObject, "WaitForDelayedStopAnim", playTime, GameManager.GameplayTime, GameManager.GameplayDeltaTime, null, StopDelayed);
				}
			}
			
			public void Play()
			{
				if(delay > 0)
				{
					Waiter.Run(anim.gameObject, "WaitForDelayedPlayAnim", delay, GameManager.GameplayTime, GameManager.GameplayDeltaTime, null, PlayDelayed);
				}
				else
				{
					PlayDelayed();
				}
			}
		}		
		
		/// <summary>
		/// Plays a sound at the particle system's position together with the system, then stops the
		/// particles after playTime.
		/// </summary>
		[Serializable]
		public class PlayParticlesOnEnd
		{
			public float delay = 0.01f;
			public float playTime = 1f;
			public ParticleSystem pSystem;
			[AudioKeySelector()]
			public string clipSfxKey = string.Empty;
			
			private void StopDelayed()
			{
				pSystem.Stop();
			}
			
			private void PlayDelayed()
			{
				// A playTime of zero or less skips everything, so neither the sound nor the
				// particles play.
				if(playTime <= 0f)
					return;
				
				AudioSourceExtended.Play(pSystem.transform.position, clipSfxKey);
				pSystem.Play();
				Waiter.Run(pSystem.gameObject, "WaitForDelayedStopParticles", playTime, GameManager.GameplayTime, GameManager.GameplayDeltaTime, null, StopDelayed);
			}
			
			public void Play()
			{
				if(delay > 0)
				{
					Waiter.Run(pSystem.gameObject, "WaitForDelayedPlayParticles", delay, GameManager.GameplayTime, GameManager.GameplayDeltaTime, null, PlayDelayed);
				}
				else
				{
					PlayDelayed();
				}
			}
		}
		/// <summary>
		/// When set, SceneWorkFlow shows the "FinalMessage" message after the ending.
		/// </summary>
		public bool hasFinalMessage = false;
		public Camera timeEffectCamera;
		public AnimationClip timeEffectCameraAnimationIn;
		public AnimationClip timeEffectCameraAnimationOut;
		public Transform focusOnEnding;
		/// <summary>
		/// Fetched in InitHandler; plays the In clip on entering a time transition and the Out clip
		/// on leaving the past.
		/// </summary>
		private AnimationExt timeEffectCameraAnim;
		/// <summary>
		/// Speed used only when focusing on transition; the other focus moves use the inherited
		/// speedCoefOnHighlight.
		/// </summary>
		public float speedCoefOnFocusSlow = 0.1f;
		public float timeEffectDelay = 0.5f;
		public float timeEffectLifespan = 5f;
		public FocusOnTransition[] focusOnTransition = new FocusOnTransition[0];
		/// <summary>
		/// Invoked once by OnAdventureCompleted, then cleared; ChangePast adds a fresh handler each
		/// round.
		/// </summary>
		public Action onAdventureComplete;
		/// <summary>
		/// Invoked by OnEndingComplete and never cleared here.
		/// </summary>
		public Action onSceneEndingComplete;
		/// <summary>
		/// Extra seconds waited after the longest show fade before OnEndingComplete.
		/// </summary>
		public float waitTimeAfterEnd = 2f;
		public ShowOnEnd[] showOnEnd = new ShowOnEnd[0];
		public HideOnEnd[] hideOnEnd = new HideOnEnd[0];
		public AnimateOnEnd[] animateOnEnd = new AnimateOnEnd[0];
		public PlayParticlesOnEnd[] particlesOnEnd = new PlayParticlesOnEnd[0];
		/// <summary>
		/// Last matched inventory-choice message; it persists, so an item with no matching message
		/// falls back to the previous one, and it is null until the first match.
		/// </summary>
		private MessageData _lastInvChoiceMessageData;
		
		/// <summary>
		/// Subscribed to a message's onCloseFinished so the choice message reopens only after the
		/// close has finished.
		/// </summary>
		public void ReopenInvChoiceMessage()
		{
			(UI_HUD.current as HUD_PastChanging).ShowMessageInvChoice(_lastInvChoiceMessageData);
		}
				
		/// <summary>
		/// Looks up the choice message for the item, then branches three ways. If Outcomes accepts
		/// the item, it closes any open message, applies the outcome's quest state and moves to
		/// ChoiceIsMade. Otherwise it opens the choice message, or closes an open one and reopens
		/// it afterwards.
		/// </summary>
		public void ApplyInventoryItem(TalviTra.Item invItem)
		{
			{ // find message that contains the choosed item 
				// Scans the scene for the message database on every call and takes the first
				// message whose invObject equals the item label.
				var invChoiceMessages = UnityEngine.Object.FindObjectOfType<MessagesDataBase>().invChoiceMessages;
				for(int i = 0; i < invChoiceMessages.Length; ++i)
				{
					var sceneChoice = invChoiceMessages[i];
					if(invItem.label == sceneChoice.message.invObject)
					{
						_lastInvChoiceMessageData = sceneChoice.message;

						break;
					}
				}
			}
			
			// Guards the lookup because no message may have matched yet.
			var message = _lastInvChoiceMessageData == null ? null : GUIManager.GetHUDsMessage<Message_InventoryChoice>(_lastInvChoiceMessageData.GetMessageCategory());
			QuestOutcome outcome;
			if(Outcomes.OnObjectClick(invItem, out outcome))
			{
				if(message != null && message.isOpened)
					message.Close();
					
				ChangeQuestState(outcome.questState.value);
				SetState(GameState.PastChanging_ChoiceIsMade);
			}
			else if(message == null || !message.isOpened)
			{
				(UI_HUD.current as HUD_PastChanging).ShowMessageInvChoice(_lastInvChoiceMessageData);
			}
			// at least one message is open 
			else
			{
				// The handler is attached before Close so it is already in place when closing
				// finishes.
				message.onCloseFinished += ReopenInvChoiceMessage;
				message.Close();
			}
		}
		
		private void DeactivateTimeEffectCamera()
		{
			timeEffectCamera.enabled = false;
		}
		/// <summary>
		/// Reuses an open time-effect window when there is one; SetStateHandler passes isForward
		/// true when heading to the present. The window opens after timeEffectDelay and lasts
		/// timeEffectLifespan.
		/// </summary>
		public Window_TimeEffect ShowTimeEffect(bool isForward)
		{
			var wTimeEffect = GUIManager.GetOpenedWindow<Window_TimeEffect>();
			if(wTimeEffect == null)
				wTimeEffect = GUIManager.GetWindow<Window_TimeEffect>();
			
			wTimeEffect.Set(isForward, timeEffectLifespan);
			GUIManager.OpenWindow(wTimeEffect, timeEffectDelay);
			
			return wTimeEffect;
		}
		
		public override void ResetAllObjectsStates()
		{
			// The base reset runs only while the timer is in the "Past" interval; in any other
			// interval nothing is reset.
			if(TM_Timer.self.gameplayInterval == TM_Timer.intervalNameToIndex("Past"))
			{
				base.ResetAllObjectsStates();
			}
		}
		
		private List<ObjectToFind> GetQuestObjectsToFind() {
			// the names of all quest objects that can be found in the scene
			var questObjs = new List<string>(QuestManager.QuestObjects());
			
			// start collecting quest ObjectToFind nodes
			var result = new List<ObjectToFind>();
			// Keeps each entry of otfAll whose invItemIdName is among the current quest object
			// names; List.Contains makes this a linear scan per entry.
			foreach(var nextQuestObjectData in QuestManager.otfAll) {
				// if question object is to added, then ObjectToFind node for that object becomes current 
				if(questObjs.Contains(nextQuestObjectData.invItemIdName)) {
					result.Add(nextQuestObjectData);
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Collects trigger objects whose enabling condition passes both the interval and the quest
		/// check.
		/// </summary>
		private List<ObjectToFind> GetTriggerObjects() {
			// extract trigger nodes (it is important that everything is precalculated properly, look at PreprocessDataContainer.cs) 
			var interval = TM_Timer.self.gameplayInterval;
			var result = new List<ObjectToFind>();
			foreach(var nextOTFSettings in objectsToFindSettings) {
				if(!nextOTFSettings.isTriggerObject) 
					continue;
				
				foreach(var nextCondition in nextOTFSettings.enabledCondition) {
					if(ObjectToFind.CheckInterval(nextCondition) && ObjectToFind.CheckQuest(nextCondition)) {
						// make sure corresponding ObjectToFind instance exists
						ObjectToFind currObjectFromDictionary = null;
						// Keys without a dictionary entry are skipped, yet the break still ends
						// the search, so each trigger setting yields at most one object.
						if(otfDictionary.TryGetValue(nextOTFSettings.keyName, out currObjectFromDictionary)) {
							result.Add(currObjectFromDictionary);
						}
						
						// stop looking for other trigger objects with the same keyName
						break;
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Extends _currentObjectsToFind_base with quest objects (only when Quest is requested) and
		/// trigger objects, then calls the base, which therefore sees the combined array.
		/// </summary>
		protected override void CreateListOfOTF(List<OTFType> availableTypes) 
		{
			// composit list of ObjectsToFind from all sources
			var currentOTF_list = new List<ObjectToFind>(this._currentObjectsToFind_base);
			
			// handle quest objects, all objects that are currently part of the quest.
			if(availableTypes.Contains(OTFType.Quest)) {
				currentOTF_list.AddRange(GetQuestObjectsToFind());
			}
			
			// handle special trigger objects 
			currentOTF_list.AddRange(GetTriggerObjects());			
			
			
			// set new object list 
			this._currentObjectsToFind_base = currentOTF_list.ToArray();
			
			base.CreateListOfOTF(availableTypes);
		}
		
		private TalviTra.Item[] GetCurrentInventoryItems()
		{
			var result = new List<TalviTra.Item>();
			var questObjs = new List<string>(QuestManager.QuestObjects());
			var invItems = DataBase.GetInventoryData().GetItems(Tools.GetGroupName());
			
			foreach(var invItem in invItems)
			{
				if(questObjs.Contains(invItem.label))
				{
					result.Add(invItem);
				}
			}
			
			return result.ToArray();
		}
		
		
		/// <summary>
		/// Keeps only the items with a positive count from what InventoryRuntime.GetAndClear
		/// returns.
		/// </summary>
		public static TalviTra.Item[] GetInventoryItems()
		{
			var result = new List<TalviTra.Item>();
			var invItems = InventoryRuntime.GetAndClear();
			
			foreach(var invItem in invItems)
			{
				if(invItem.count > 0)
				{
					result.Add(invItem);
				}
			}
			
			return result.ToArray();
		}
				
		/// <summary>
		/// Zeroing every count makes GetInventoryItems drop all items, and clearing the callback
		/// after invoking it makes each subscription fire once.
		/// </summary>
		private void OnAdventureCompleted()
		{
			// to prevent to able to open window again, and to able to find objects again
			var items = InventoryRuntime.GetItems();
			foreach(var item in items)
				item.count = 0;
					
			if(onAdventureComplete != null)
			{
				onAdventureComplete();
				onAdventureComplete = null;
			}
		}
		
		private void OnChangeInterval()
		{
			// Plays the Out clip only while the camera is on and the interval is not 1; the camera
			// is disabled when the clip finishes. This uses GameManager.Time rather than the
			// gameplay clock.
			if(timeEffectCamera.enabled == true && TM_Timer.self.gameplayInterval != 1/*Past*/)
			{
				timeEffectCameraAnim.Play(0f, AnimationExt.Mode.StopOthers, timeEffectCameraAnimationOut, AnimationExt.Direction.Forward, null, DeactivateTimeEffectCamera, GameManager.Time, GameManager.DeltaTime);
			}
		}
		
		/// <summary>
		/// During a transition, locks the HUD and deactivates the current objects to find; they are
		/// reactivated when the transition ends.
		/// </summary>
		public void OnTimeTransitionMode(bool onTransition)
		{
			if(UI_HUD.current != null)
				(UI_HUD.current as HUD_PastChanging).OnTimeTransitionLock(onTransition);
			
			SetCurrentOTFActive(!onTransition);
		}
		
		/// <summary>
		/// Returns with input untouched when no object is applied; otherwise FocusStop re-enables
		/// player input when the parallax stops.
		/// </summary>
		private void FocusAppliedObjectStart()
		{
			var appliedObject = Outcomes.GetAppliedObject(QuestManager.GetCurrentQuestValue());
			if(appliedObject == null)
				return;
			
			ParallaxScript.UsePlayerInput = false;
			ParallaxScript.Instance.MoveToTarget(appliedObject, speedCoefOnHighlight);
			ParallaxScript.Instance.onStop += FocusStop;
		}
		
		private void FocusOnEnding()
		{
			ParallaxScript.UsePlayerInput = false;
			// No onStop handler is added here, so player input stays off after the ending focus.
			ParallaxScript.Instance.MoveToTarget(focusOnEnding, speedCoefOnHighlight);
		}
		
		private void FocusStop()
		{
			ParallaxScript.UsePlayerInput = true;
		}
		
		private void FocusObjectOnTransition()
		{
			Transform obj = null;
			
			var sceneState = QuestManager.GetCurrentQuestValue();
			foreach(var nextState in focusOnTransition)
			{
				if(nextState.questState.value == sceneState)
				{
					obj = nextState.obj;
					break;
				}
			}
			
			if(obj == null)
				return;

			ParallaxScript.UsePlayerInput = false;
			ParallaxScript.Instance.MoveToTarget(obj, speedCoefOnFocusSlow);
			ParallaxScript.Instance.onStop += FocusStop;
		}
		
		/// <summary>
		/// For quest objects, adds the first inventory item of the current group whose label
		/// matches, before the base click handling.
		/// </summary>
		protected override void OnObjectClick(ObjectToFind clickedObject) 
		{
			if(clickedObject.type == OTFType.Quest)
			{
				// put item into inventory 
				var invItems = DataBase.GetInventoryData().GetItems(Tools.GetGroupName());
				foreach(var nextItem in invItems) 
				{
					if(nextItem.label == clickedObject.invItemIdName) 
					{
						InventoryRuntime.AddItem(nextItem);
						break;
					}
				}
			}
			
			base.OnObjectClick(clickedObject);
		}
		
		protected override void OnChangeQuestState()
		{
			base.OnChangeQuestState();
			
			// Outcomes is updated after the base state change, with the new current quest value.
			Outcomes.SetOutcome(QuestManager.GetCurrentQuestValue());
		}
		
		private void OnEndingComplete()
		{
			if(onSceneEndingComplete != null)
				onSceneEndingComplete();
			
			(UI_HUD.current as HUD_PastChanging).pause.SetActive(false, true);
		}
		
		
		/// <summary>
		/// An Inactive cursor is left alone. Anything other than an inventory item resets the
		/// cursor to Default, and hovering an item shows Hand.
		/// </summary>
		private void OnHoverUICallback(GameObject go, bool isOver)
		{
			if(UI_Cursor.State == UI_Cursor.CursorState.Inactive) 
				return;
			
			var invItem = go.GetComponent<UI_InventoryItem>();
			if(invItem == null)
			{
				UI_Cursor.State = UI_Cursor.CursorState.Default;
				return;
			}
			
			if(isOver)
			{
				UI_Cursor.State = UI_Cursor.CursorState.Hand;
			}
			else
			{
				UI_Cursor.State = UI_Cursor.CursorState.Default;
			}
		}
		
		private void OnPressUICallback(GameObject go, bool isPressed)
		{
			if(UI_Cursor.State == UI_Cursor.CursorState.Inactive) 
				return;
			
			var invItem = go.GetComponent<UI_InventoryItem>();
			if(invItem == null)
			{
				UI_Cursor.State = UI_Cursor.CursorState.Default;
				return;
			}
			
			// Pressing an inventory item shows Grab; releasing it returns to Hand, since the
			// pointer is still over it.
			if(isPressed)
			{
				UI_Cursor.State = UI_Cursor.CursorState.Grab;
			}
			else
			{
				UI_Cursor.State = UI_Cursor.CursorState.Hand;
			}
			
		}
		
		private void OnChangeCursorStateCallback(UI_Cursor.CursorState state, UI_Cursor.CursorState prevState)
		{
			// When the cursor leaves Inactive while over the inventory, Hand is restored, because
			// no hover event would set it.
			if(prevState == UI_Cursor.CursorState.Inactive)
			{
				if((UI_HUD.current as HUD_PastChanging).IsCursorOverInventory())
				UI_Cursor.State = UI_Cursor.CursorState.Hand;
			}
		}
		
		
		
		#region overrides
		/// <summary>
		/// The base and Outcomes are initialised before the camera animation and the listeners,
		/// which CleanupHandler removes one for one.
		/// </summary>
		protected override void InitHandler()
		{
			base.InitHandler();
			
			Outcomes.Init();
			
			timeEffectCameraAnim = AnimationExt.Get(timeEffectCamera.gameObject);
			
			Messenger.AddListener(TM_Event.TM_ChangeInterval.ToString(), OnChangeInterval);
			Messenger.AddListener<bool>(TM_Event.TM_TimeTransition.ToString(), OnTimeTransitionMode);	
			
			UICamera.onPress += OnPressUICallback;
			UICamera.onHover += OnHoverUICallback;
			UI_Cursor.Instance.onChangeStateCallback += OnChangeCursorStateCallback;
		}
		
		protected override void CleanupHandler()
		{
			base.CleanupHandler();
			
			// Emptying the runtime inventory on cleanup keeps items from carrying into another
			// scene.
			InventoryRuntime.Clear();
			
			Messenger.RemoveListener(TM_Event.TM_ChangeInterval.ToString(), OnChangeInterval);
			Messenger.RemoveListener<bool>(TM_Event.TM_TimeTransition.ToString(), OnTimeTransitionMode);	
			
			UICamera.onPress -= OnPressUICallback;
			UICamera.onHover -= OnHoverUICallback;
			UI_Cursor.Instance.onChangeStateCallback -= OnChangeCursorStateCallback;
		}
		
		/// <summary>
		/// Puts each end group in the opposite of its ending state, and each animated object into
		/// its activeOnAwake state.
		/// </summary>
		protected override void ScenePreprocessHandler()
		{
			base.ScenePreprocessHandler();
			
			foreach(var show in showOnEnd)
			{
				show.HideImmediate();
			}
			
			foreach(var hide in hideOnEnd)
			{
				hide.ShowImmediate();
			}
			
			foreach(var animate in animateOnEnd)
			{
				if(animate.anim.gameObject.activeSelf != animate.activeOnAwake)
					animate.anim.gameObject.SetActive(animate.activeOnAwake);
			}
		}
		
		protected override void ScenePostprocessHandler()
		{
			// Snaps the show and hide groups to their final ending states.
			base.ScenePostprocessHandler();
			
			foreach(var show in showOnEnd)
			{
				show.ShowImmediate();
			}
			
			foreach(var hide in hideOnEnd)
			{
				hide.HideImmediate();
			}
		}
		
		protected override SceneType GetSceneTypeHandler()
		{
			return SceneType.PastChanging;
		}
		
		protected override void SetStateHandler(GameState state, Action[] actions = null, object[] args = null) 
		{
			base.SetStateHandler(state, actions, args);
			
			switch(state) 
			{			
			// Here args[0] must be a TimeType and actions[0] the callback handed to
			// TM_Timer.changeTime; SetTime supplies both.
			case GameState.PastChanging_TimeTransition:
				foreach(var otf in _currentObjectsToFind)
					otf.SetToActiveToFind(false);
				timeEffectCamera.enabled = true;
				timeEffectCameraAnim.Play(0f, AnimationExt.Mode.StopOthers, timeEffectCameraAnimationIn, AnimationExt.Direction.Forward, null, null, GameManager.Time, GameManager.DeltaTime);
				var wantedTime = (TimeType)args[0];	
				ShowTimeEffect(wantedTime == TimeType.Present);
				TM_Timer.changeTime(wantedTime, actions[0]);
				UI_HUD.current.SetState(state);
				FocusObjectOnTransition();
			break;
			
			case GameState.PastChanging_ChangePast:
				UI_HUD.current.SetState(state);
				ParallaxScript.UsePlayerInput = true;
			break;
			
			case GameState.PastChanging_ChoiceIsMade:
				// OnAdventureCompleted goes to the HUD as its callback, and player input is
				// disabled while the applied object is focused.
				UI_HUD.current.SetState(state, SceneManager.Instance<SceneManager_PastChanging>().OnAdventureCompleted);
				FocusAppliedObjectStart();
				ParallaxScript.UsePlayerInput = false;
			break;
			
			case GameState.Ending:
				UI_HUD.current.SetState(state);
				
				// maxTime is the longest delay + fadeTime among the show groups; the hide groups,
				// animations and particles are not counted. Example: show groups (0.5, 1) and (0,
				// 2) give maxTime 2, so with the default waitTimeAfterEnd the wait is 2 + 2 + 0.1
				// = 4.1 s.
				var maxTime = 0f;
				
				for(var i = 0; i < showOnEnd.Length; ++i)
				{
					var show = showOnEnd[i];
					show.Show();
					
					if(maxTime < show.delay + show.fadeTime)
						maxTime = show.delay + show.fadeTime;
				}
				
				for(var i = 0; i < hideOnEnd.Length; ++i)
				{
					hideOnEnd[i].Hide();
				}
				
				for(var i = 0; i < animateOnEnd.Length; ++i)
				{
					var animate = animateOnEnd[i];
					if(!animate.activeOnAwake)
						animate.anim.gameObject.SetActive(true);
					animate.Play();
				}
				
				for(var i = 0; i < particlesOnEnd.Length; ++i)
				{
					particlesOnEnd[i].Play();
				}

				Waiter.Run(this.gameObject, "WaitForEndingComplete", maxTime + waitTimeAfterEnd + 0.1f, GameManager.GameplayTime, GameManager.GameplayDeltaTime, null, OnEndingComplete);				
				
				FocusOnEnding();
				break;
			}
		}
		#endregion overrides
		
		#region coroutines
		/// <summary>
		/// Waits frame by frame until the plot cards menu raises onShowEnd.
		/// </summary>
		private IEnumerator ShowPhotos(Menu_PlotCards.ShowMode showMode)
		{
			var cardsShowEnded = false;
			var menuCards = (UI_HUD.current as HUD_PastChanging).ShowPlotCards(showMode);
			menuCards.onShowEnd += ()=> cardsShowEnded = true;
			
			while(!cardsShowEnded)
			{
				yield return null;
			}
		}
		
		/// <summary>
		/// Waits until TM_Timer invokes the action passed as actions[0].
		/// </summary>
		private IEnumerator SetTime(TimeType time)
		{
			var timeChanged = false;
			SetState(GameState.PastChanging_TimeTransition, new Action[]{()=>timeChanged = true}, new object[]{time});
			
			while(!timeChanged)
			{
				yield return null;
			}
		}
		
		private IEnumerator ShowChooseItemHelp()
		{
			// Shown only once; if the help was already shown, the coroutine ends at once.
			if(HelpIsShown("ChooseItem"))
				yield break;
			
			// Any click closes the help; the game is paused while it is shown, and the help is
			// placed 7.5 units above the inventory grid.
			InputDispatcher.instance.onClickCallback += CloseHelpOnClick;
				var helpShown = false;
				SetHelpPosition("ChooseItem", (UI_HUD.current as HUD_PastChanging).GridInventoryPosition() + Vector3.up*7.5f);
				ShowHelps(new []{"ChooseItem"}, true, 1f, ()=>GamePause.SetActive(true), ()=>{GamePause.SetActive(false);helpShown = true;});
			while(!helpShown)
			{
				yield return null;
			}
			
			InputDispatcher.instance.onClickCallback -= CloseHelpOnClick;
		}
		
		private void CloseHelpOnClick(GameObject target)
		{
			CloseCurrentHelp();
		}
		
		/// <summary>
		/// The help must finish first; after that, the loop waits until OnAdventureCompleted fires
		/// for the item choice.
		/// </summary>
		private IEnumerator ChangePast()
		{
			var pastChanged = false;
			SetState(GameState.PastChanging_ChangePast);
			onAdventureComplete += ()=>pastChanged = true;
			
			yield return StartCoroutine(ShowChooseItemHelp());
			
			while(!pastChanged)
			{
				yield return null;
			}
		}
		
		/// <summary>
		/// Waits until OnEndingComplete invokes onSceneEndingComplete.
		/// </summary>
		private IEnumerator Ending()
		{
			var endingComplete = false;
			SetState(GameState.Ending);
			onSceneEndingComplete += ()=> endingComplete = true;
			
			while(!endingComplete)
			{
				yield return null;
			}
		}
		#endregion coroutines
		
		/// <summary>
		/// Each step finishes before the next begins. The quest state is advanced after the default
		/// and bad outcome messages, and the second search passes true to SetOTFs.
		/// </summary>
		protected override IEnumerator SceneWorkFlow()
		{
			yield return StartCoroutine(ShowQMsg("OnStart"));
			yield return StartCoroutine(SetOTFs(false, default(OTFType)));
			yield return StartCoroutine(ShowPhotos(Menu_PlotCards.ShowMode.FirstTime));
			yield return StartCoroutine(ShowQMsg("DefaultOutcome"));
			GUIManager.CloseMenu(GUIManager.GetOpenedMenu<Menu_PlotCards>(), null);
			ChangeQuestState( QuestManager.GetOutQuestValue() );
			yield return StartCoroutine(SetTime(TimeType.Past));
			yield return StartCoroutine(SetOTFs(false, OTFType.Quest, OTFType.Ordinary));
			yield return StartCoroutine(ChangePast());
			yield return StartCoroutine(SetTime(TimeType.Present));
			
			yield return StartCoroutine(ShowPhotos(Menu_PlotCards.ShowMode.SecondTime));
			yield return StartCoroutine(ShowQMsg("BadOutcome"));
			GUIManager.CloseMenu(GUIManager.GetOpenedMenu<Menu_PlotCards>(), null);
			ChangeQuestState( QuestManager.GetOutQuestValue() );
			yield return StartCoroutine(SetTime(TimeType.Past));
			yield return StartCoroutine(SetOTFs(true, OTFType.Quest, OTFType.Ordinary));
			yield return StartCoroutine(ChangePast());
			yield return StartCoroutine(SetTime(TimeType.Present));
			
			yield return StartCoroutine(ShowPhotos(Menu_PlotCards.ShowMode.SecondTime));
			yield return StartCoroutine(ShowQMsg("GoodOutcome"));
			GUIManager.CloseMenu(GUIManager.GetOpenedMenu<Menu_PlotCards>(), null);
			yield return StartCoroutine(Ending());
			if(hasFinalMessage)
				yield return StartCoroutine(ShowQMsg("FinalMessage"));
		}
	}
}
