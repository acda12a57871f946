/*
 * Plays this object's child particle systems with a fade in when a quest state passes during a
 * chosen time interval, then fades them out after playTime. The check runs on quest changes,
 * interval changes and time transition events, and only while the timer's transition flag equals
 * onTimeTransitionActive. An optional delay runs through a named wait, and playOnce allows only
 * one start.
 */
using UnityEngine;
using Game;

public class HighlightUsedObject : MonoBehaviour
{
	
	[QuestState]
	public TM_QuestStateData quest;
	
	[TM_IntervalIndex]
	public int timeInterval = -1;
	private ParticleSystem[] pSystems;
	
	public float fadeTime = 0.5f;
	public float playTime = 1.5f;
	public float delayTime;
	
	public bool playOnce = true;
	private bool _playedOnce;
	private bool _isPlaying;
	private bool _isWaitingForDelay;
	
	public bool onTimeTransitionActive = true;
	
	[AudioKeySelector("")]
	public string clipSfxKey = string.Empty;
	
	
	private void	Play()
	{
		_isPlaying = true;
		
		foreach(var p in pSystems)
		{
			p.Clear();
			p.gameObject.TweenAlpha(1.0f, fadeTime);
			p.Play();
		}
	}
	
	private void	Stop()
	{
		_isPlaying = false;
		
		foreach(var p in pSystems)
		{
			p.gameObject.TweenAlpha(0.0f, fadeTime);
			p.Stop();
		}
	}
	
	public void	ShowEffect(float playbackTime)
	{
		AudioSourceExtended.Play(transform.position, clipSfxKey, 1.0f);
		Play();
		
		// Stopping the named wait before running it again leaves one pending stop per object, so
		// repeated calls restart the countdown.
		Waiter.Stop(gameObject, "HighlightUsed_WaitForStop");
		Waiter.Run(	gameObject, "HighlightUsed_WaitForStop", 
				playbackTime, GameManager.Time, GameManager.DeltaTime, null,
				Stop, Stop);
	}
	
	private void	ShowDelayed()
	{
		ShowEffect(playTime);
		_isWaitingForDelay = false;
	}
	
	private void	UpdateState()
	{
		// With the default true this acts only during a time transition; with false, only outside
		// one.
		if (onTimeTransitionActive != TM_Timer.self.onTransition)
			return;
	
		// _playedOnce is set before any delay starts, so a pending delayed show already counts as
		// played.
		if (playOnce && _playedOnce)
			return;
		
		if (_isPlaying || _isWaitingForDelay)
			return;
		
		if (QuestManager.TestQuest(quest.value) && TM_Timer.self.gameplayInterval == timeInterval)
		{
			_playedOnce = true;
			
			// A positive delay defers the show through a named wait; zero or a negative value
			// shows at once.
			if (delayTime > 0.0f)
			{
				_isWaitingForDelay = true;
				Waiter.Run(	gameObject, "HighlightUsed_WaitForDelay", 
						delayTime, GameManager.Time, GameManager.DeltaTime, null,
						ShowDelayed, null);
			}
			else
				ShowDelayed();
		}
	}
	
	/// <summary>
	/// Transition events whose flag differs from onTimeTransitionActive are dropped before
	/// UpdateState makes the same check.
	/// </summary>
	private void	UpdateStateOnTimeTransition(bool isOnTransition)
	{
		if (isOnTransition != onTimeTransitionActive)
			return;
			
		UpdateState();
	}
	
	private void Awake ()
	{
		// Systems are collected from children only if none are set yet, and they start invisible.
		if (pSystems == null || pSystems.Length == 0)
			pSystems = GetComponentsInChildren<ParticleSystem>();
		
		foreach(var p in pSystems)
			p.gameObject.SetAlpha(0.0f);
		
		_isPlaying = false;
		_isWaitingForDelay = false;
		_playedOnce = false;
		
		Messenger.AddListener(GameEvent.QuestManager_OnChangeQuestState.ToString(),	UpdateState);
		Messenger.AddListener(TM_Event.TM_ChangeInterval.ToString(),				UpdateState);
		Messenger.AddListener<bool>(TM_Event.TM_TimeTransition.ToString(),			UpdateStateOnTimeTransition);
	}
	
	private void OnDestroy ()
	{
		Messenger.RemoveListener(GameEvent.QuestManager_OnChangeQuestState.ToString(),	UpdateState);
		Messenger.RemoveListener(TM_Event.TM_ChangeInterval.ToString(),				UpdateState);
		Messenger.RemoveListener<bool>(TM_Event.TM_TimeTransition.ToString(),			UpdateStateOnTimeTransition);
	}
}
