/*
 * Tracks one findable scene object across game time intervals and quest changes. Each interval
 * index maps to a flag saying whether the object may still appear then; the flag combines with
 * optional setting conditions to decide whether the idle sprite fades in or out. A click marks it
 * found, clears the flags for the current and later intervals, plays the click sprite animation
 * and broadcasts the found event. init must run before play, because it prepares fade components
 * and fills the interval flags that the other methods read.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game
{
	public class	ObjectToFind : TimeStatable
	{
		public const string	FOCUSED_LAYER = "Focused";
		
		public bool	isBlocked;
		public bool	isFound { get; private set; }
		
		#region Delegates
		public delegate void	OnClickDelegate(ObjectToFind otf);
		public delegate void	OnClickEndDelegate(ObjectToFind otf);
		public delegate void	OnFocusClickDelegate(ObjectToFind otf);
		#endregion
		
		#region Public Fields
		public string		caption;
		public OTFType		type;
				
		public string		inventorySpriteName;
		
		public string		shadowSpriteName;
		public Vector3		shadowSpritePosition = Vector3.zero;
		
		public GameObject	onClickSprite;
		public GameObject	idleSprite;
		public GameObject	shadowSprite;
		
		public Transform	hintTarget;
		
		public string		invItemIdName;
		
		public bool			hideFocusAfterAnimation = true;
		
		public bool			dontHideOnClick;
		#endregion
		
		#region Callbacks
		public	OnClickDelegate	onClick;
		public	OnClickEndDelegate	onClickEnd;
		public	OnFocusClickDelegate	onFocusClick;
		#endregion
		
		public Transform	HintTarget
		{
			get	{ return hintTarget == null ? transform : hintTarget; }
		}
		
		#region Private Fields
		private ObjectToFindSpecialSetting settingsData;
		/// <summary>
		/// Interval index to "may appear in this interval"; filled by resetTimeStates and cleared
		/// forward by OnClick.
		/// </summary>
		private Dictionary<int, bool> states = new Dictionary<int, bool>();
		/// <summary>
		/// Result of the last resetState, which Evaluate returns; Reset sets it back to true.
		/// </summary>
		private bool _evaluate = true;
		#endregion
		
		/// <summary>
		/// Quest changes re-run the visibility check through onWealthChanged, but only while the
		/// object is unfound.
		/// </summary>
		protected override void	onAwake()
		{
			isBlocked = false;
			Messenger.AddListener(GameEvent.QuestManager_OnChangeQuestState.ToString(), onWealthChanged);
		}
		
		public void	init(ObjectToFindSpecialSetting settingsData)
		{
			var onClickFade = onClickSprite.GetComponent<FadableObject>();
			var idleFade = idleSprite.GetComponent<FadableObject>();
			var _fade = gameObject.GetComponent<FadableObject>();
			
			if (onClickFade == null)
				onClickFade = onClickSprite.AddComponent<FadableObject>();
				
			if (idleFade == null)
				idleFade = idleSprite.AddComponent<FadableObject>();
			
			if (_fade == null)
				_fade = gameObject.AddComponent<FadableObject>();
			
			onClickFade.Init();
			idleFade.Init();
			_fade.Init();
			
			if (settingsData != null)
				this.settingsData = settingsData;
			
			// Starts every interval as available, which discards flags left from an earlier click.
			resetTimeStates();
		}
		
		private void	resetTimeStates()
		{
			states.Clear();
			for(var interval = 0; interval < TM_Timer.GetTimeIntervalList().Length; ++interval)
			{
				if (!states.ContainsKey(interval))
					states.Add(interval, true);
			}
		}
		
		/// <summary>
		/// Sets the flags to true from startState to the last interval, keeping those before it,
		/// then re-runs the visibility check.
		/// </summary>
		public void	ResetStates(int startState)
		{
			for(var interval = startState; interval < TM_Timer.GetTimeIntervalList().Length; ++interval)
				states[interval] = true;
			
			resetState();
		}
		
		public void	Reset()
		{
			GetComponent<Collider>().enabled = false;
			gameObject.SetActive(true);
			
			_evaluate = true;
		}
		
		public bool	Evaluate()
		{
			return _evaluate;
		}
		
		public bool	isTriggerObject
		{
			get
			{
				return settingsData != null && settingsData.isTriggerObject;
			}
		}
		
		public void	SetToActiveToFind(bool active)
		{
			GetComponent<Collider>().enabled = active;
		}
		
		public void	MarkAsFound()
		{
			if (isFound)
				return;
		
			isFound = true;
		}
		
		/// <summary>
		/// The blocked and found guards make this a one-time action; later clicks do nothing.
		/// </summary>
		private void	OnClick()
		{
			if (isBlocked || isFound)
				return;
		
			isFound = true;
			
			//show on click object
			//hide idle
			GetComponent<Collider>().enabled = false;
			
			// Clears the flags for the current interval and every later one, but not earlier ones:
			// with 4 intervals and current interval 1, flags 1 to 3 become false and flag 0 keeps
			// its value.
			int end = TM_Timer.GetTimeIntervalList().Length;
			
			for(var interval = TM_Timer.self.gameplayInterval; interval < end; ++interval)
				states[interval] = false;
			
			if (!dontHideOnClick)
				idleSprite.TweenAlpha(0.0f, DataBase.GetObjectsToFindFadeSettings().fadeDownSpeed);
			
			var onClickTk = onClickSprite.GetComponent<tk2dBaseSprite>();
			if (onClickTk != null)
				onClickTk.SortingOrder = 0;
			
			onClickSprite.layer = LayerMask.NameToLayer(FOCUSED_LAYER);
			onClickSprite.gameObject.SetActive(true);
			
			onClickSprite.GetComponent<Animation>().Rewind();
			onClickSprite.GetComponent<UIPlayAnimation>().Play(true);
			
			
			// Broadcast runs before the local onClick callback, so event listeners already see
			// isFound as true.
			Messenger.Broadcast<ObjectToFind>(GameEvent.ObjectToFind_OnFoundObject.ToString(), this);
			
			if (onClick != null)
				onClick(this);
		}
		
		public void	OnFocusClick()
		{
			if (onFocusClick != null)
				onFocusClick(this);
		}
		
		public void	HideFocusAnimated(string clipName)
		{
			ActiveAnimation.Play(onClickSprite.GetComponent<Animation>(), clipName,
								AnimationOrTween.Direction.Forward);
		}
		
		/// <summary>
		/// Unless dontHideOnClick is set, hides the whole object and leaves the idle sprite active
		/// but at zero alpha, ready for a later fade in.
		/// </summary>
		public void	onClickAnimationComplete()
		{
			if (!dontHideOnClick)
			{
				gameObject.SetActive(false);
				idleSprite.SetActive(true);
				idleSprite.SetAlpha(0.0f);
			}
				
			if (hideFocusAfterAnimation)
			{
				onClickSprite.SetAlpha(0.0f);
				onClickSprite.SetActive(false);
			}
			
			if (onClickEnd != null)
				onClickEnd(this);
		}
		
		private void	onWealthChanged()
		{
			if (!isFound)
				resetState();
		}
		
		/// <summary>
		/// Reactivates the object if the new interval allows it, then re-checks after a random 0.1
		/// to 0.6 second delay.
		/// </summary>
		protected override void	onTimeChanged()
		{
			//on interval change check
			
			if(!gameObject.activeSelf && stateIsAvailable)
				gameObject.SetActive(true);
			
			if (states.ContainsKey(TM_Timer.self.gameplayInterval))
				Invoke("resetState", Random.Range(0.1f, 0.6f));
		}
		
		public static bool	CheckInterval(ObjectToFindCondition cond)
		{
			return cond.timeIntervals.Contains(TM_Timer.self.gameplayInterval);
		}
		
		public static bool	CheckQuest(ObjectToFindCondition cond)
		{
			foreach(var qv in cond.quests)
			{
				if (QuestManager.TestQuest(qv.value))
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// With no settings, the interval flag decides alone. With settings, the flag must also be
		/// true and at least one enabled condition must list the current interval and pass one of
		/// its quests; an empty condition list, or a condition with no quests, gives false.
		/// </summary>
		public bool	stateIsAvailable
		{
			get
			{
				if (settingsData == null)
					return states[TM_Timer.self.gameplayInterval];
				
				if (!states[TM_Timer.self.gameplayInterval])
					return false;
				
				foreach(var cond in settingsData.enabledCondition)
				{
					if (CheckInterval(cond) && CheckQuest(cond))
						return true;
				}
				
				return false;
			}
		}
		
		/// <summary>
		/// An available object is activated and fades in. Otherwise it fades out and is deactivated
		/// only when the fade ends, through onAlphaTweenComplete_state.
		/// </summary>
		private void	resetState()
		{
			var state = stateIsAvailable;
			if (state == true)
			{
				gameObject.SetActive(true);
				
				idleSprite.TweenAlpha(	1.0f, DataBase.GetObjectsToFindFadeSettings().fadeUpSpeed);
			}
			else
			{
				System.Action<GameObject> action = onAlphaTweenComplete_state;
				idleSprite.TweenAlpha(	0.0f, DataBase.GetObjectsToFindFadeSettings().fadeDownSpeed, 0.0f, action);
			}
			_evaluate = state;
		}
		
		private void	onAlphaTweenComplete_state(GameObject go)
		{
			gameObject.SetActive(false);
		}
		
	}
}
