/*
 * Runs a hidden-object scene in which the player is given one riddle at a time, each taken from an
 * object's caption. The HUD moves through the riddles with GetNextTextKey and GetPrevTextKey,
 * which step a shared index _lastTextIdx through _currentObjectsToFind and skip objects already
 * found. When hasTimeRewindAtBeginning is set, InitHandler subscribes to the time messages.
 * SceneWorkFlow then shows diary help and a message, and enters PastChanging_TimeTransition, which
 * plays the time-effect camera, opens the effect window and calls TM_Timer.changeTime. Clicking a
 * found object opens its photo, and the next press closes it rather than counting as a wrong
 * click. AllObjectsAreFound is only accepted after OnNextText receives an empty key.
 */
using UnityEngine;
using System.Collections;
using Custom;

namespace Game
{
	public class SceneManager_Hill : SceneManager_FindObjects
	{
		/// <summary>
		/// if true then rewind time at the level begin
		/// </summary>
		public bool hasTimeRewindAtBeginning;

		/// <summary>
		/// Passed to GUIManager.OpenWindow as its delay when the time-effect window is opened.
		/// </summary>
		public float timeEffectDelay = 0.5f;
		/// <summary>
		/// Passed to Window_TimeEffect.Set together with the direction.
		/// </summary>
		public float timeEffectLifespan = 5.0f;
		public Camera timeEffectCamera;
		public AnimationClip timeEffectCameraAnimationIn;
		public AnimationClip timeEffectCameraAnimationOut;
		[AudioKeySelector()]
		public string onFoundSfxKey = string.Empty;
		[AudioKeySelector()]
		public string onShowPhotoSfxKey = string.Empty;

		public AnimationClip onOtfHide;
		
		/// <summary>
		/// Fetched in InitHandler only when hasTimeRewindAtBeginning is set, and used by the
		/// transition state and OnChangeInterval.
		/// </summary>
		AnimationExt timeEffectCameraAnim;

		/// <summary>
		/// Holds the captions of _currentObjectsToFind at the same indices, so one index addresses
		/// both arrays; it stays empty until FindObjects_LookingForObjects.
		/// </summary>
		string[]	_textKeys;
		/// <summary>
		/// Index of the current riddle in _textKeys and _currentObjectsToFind; -1 means no riddle
		/// has been picked yet.
		/// </summary>
		int			_lastTextIdx;
		/// <summary>
		/// Count of riddles solved so far, reset on FindObjects_LookingForObjects and reported to
		/// the HUD.
		/// </summary>
		int			_solved;
		/// <summary>
		/// Object whose photo is open; null when none is open, which decides whether presses and
		/// empty clicks close a photo.
		/// </summary>
		ObjectToFind _lastFound;
		/// <summary>
		/// Set by OnNextText and read by ValidateState to gate FindObjects_AllObjectsAreFound.
		/// </summary>
		bool		_noTextKey;
		/// <summary>
		/// Records whether the last press closed a photo, so the click that follows is not treated
		/// as a wrong-place click.
		/// </summary>
		bool _lastPress_ClosePhoto;
		
		#region implemented abstract members of SceneManager
		
		protected override void InitHandler ()
		{
			base.InitHandler ();
			_lastPress_ClosePhoto = false;
			_lastFound = null;

			// With no keys and index -1, GetNextTextKey returns null and GetCurrentOTF returns
			// null until the keys are filled in.
			_textKeys = new string[0];
			_lastTextIdx = -1;
			targetCount = 1000;
			// if scene begins with past then register to time change event to update time effect
			if (hasTimeRewindAtBeginning)
			{
				timeEffectCameraAnim = Custom.AnimationExt.Get(timeEffectCamera.gameObject);
				// These subscriptions sit under the same flag as their removal in CleanupHandler,
				// so the add and remove calls stay paired.
				Messenger.AddListener(TM_Event.TM_ChangeInterval.ToString(), OnChangeInterval);
				Messenger.AddListener<bool>(TM_Event.TM_TimeTransition.ToString(), OnTimeTransitionMode);
			}
		}

		protected override void CleanupHandler ()
		{
			base.CleanupHandler ();
			if (hasTimeRewindAtBeginning)
			{
				Messenger.RemoveListener(TM_Event.TM_ChangeInterval.ToString(), OnChangeInterval);
				Messenger.RemoveListener<bool>(TM_Event.TM_TimeTransition.ToString(), OnTimeTransitionMode);
			}
		}

		/// <summary>
		/// Reuses the Window_TimeEffect that is already open, if any, and otherwise fetches one; it
		/// is then reconfigured and opened in either case.
		/// </summary>
		public Window_TimeEffect ShowTimeEffect(bool isForward)
		{
			Window_TimeEffect timeEffect = GUIManager.GetOpenedWindow<Window_TimeEffect>();
			if (timeEffect == null)
			{
				timeEffect = GUIManager.GetWindow<Window_TimeEffect>();
			}

			timeEffect.Set(isForward, timeEffectLifespan);
			GUIManager.OpenWindow(timeEffect, timeEffectDelay);
			return timeEffect;
		}

        void DeactivateTimeEffectCamera()
        {
            timeEffectCamera.enabled = false;
        }

		/// <summary>
		/// On TM_ChangeInterval message handler
		/// </summary>
		void OnChangeInterval()
		{
			// The out animation only plays while the effect camera is still on and the interval is
			// not 1; DeactivateTimeEffectCamera runs as its end callback and switches the camera
			// off.
			if (timeEffectCamera.enabled && TM_Timer.self.gameplayInterval != 1)
			{
				timeEffectCameraAnim.Play(0, AnimationExt.Mode.StopOthers, timeEffectCameraAnimationOut, AnimationExt.Direction.Forward, null, DeactivateTimeEffectCamera, GameManager.GameplayTime, GameManager.GameplayDeltaTime);
			}
		}

		public ObjectToFind GetCurrentOTF()
		{
			// No riddle has been picked yet, so there is no current object.
			if (_lastTextIdx < 0) return null;

			return _currentObjectsToFind[_lastTextIdx];
		}

		/// <summary>
		/// Blocks the current object and disables its collider so it cannot be clicked;
		/// ActivateCurrentOtf reverses both.
		/// </summary>
		public void DeactivateCurrentOtf()
		{
			if (_lastTextIdx < 0) return;
            _currentObjectsToFind[_lastTextIdx].isBlocked = true;
            _currentObjectsToFind[_lastTextIdx].GetComponent<BoxCollider>().enabled = false;
		}

		public void ActivateCurrentOtf()
		{
			if (_lastTextIdx < 0) return;
			_currentObjectsToFind[_lastTextIdx].isBlocked = false;
			_currentObjectsToFind[_lastTextIdx].GetComponent<BoxCollider>().enabled = true;
		}

		/// <summary>
		/// Hides the previous object's photo if it was found and blocks it, then steps forward with
		/// wrap-around to the next object not yet found. With 3 keys, an index of 1, object 2 found
		/// and object 0 not, it checks 2, then 0, and returns key 0. If every object is found, each
		/// index is tried once and null is returned.
		/// </summary>
		public string GetNextTextKey()
		{
			if (_lastTextIdx > -1)
			{
				HideFocusIfFound();

				DeactivateCurrentOtf();
			}
			
			for (int attempt = 1; attempt <= _textKeys.Length; attempt++)
			{
				// Starting from -1, the first pick is 0; the modulo wraps the last index back to
				// 0.
				_lastTextIdx = (_lastTextIdx + 1) % _textKeys.Length;
				if (!_currentObjectsToFind[_lastTextIdx].isFound)
				{
					return _textKeys[_lastTextIdx];
				}
			}

			return null;
		}

		/// <summary>
		/// Steps backwards the same way; it hides and blocks the current object without checking
		/// the index, so a riddle must already be picked.
		/// </summary>
		public string GetPrevTextKey()
		{
			HideFocusIfFound();
			DeactivateCurrentOtf();
			for (int attempt = 1; attempt <= _textKeys.Length; attempt++)
			{
				// Wraps from 0 (or from -1) to the last index.
				_lastTextIdx = _lastTextIdx > 0 ? _lastTextIdx - 1 : _textKeys.Length - 1;
				if (!_currentObjectsToFind[_lastTextIdx].isFound)
				{
					return _textKeys[_lastTextIdx];
				}
			}
			return null;
		}

		/// <summary>
		/// Valid only once _lastTextIdx is at least 0.
		/// </summary>
		public bool GetIsFound()
		{
			return _currentObjectsToFind[_lastTextIdx].isFound;
		}

		/// <summary>
		/// _lastFound is cleared whether or not the object was found; the hide animation plays only
		/// for a found object.
		/// </summary>
		public void HideFocusIfFound()
		{
			_lastFound = null;
			if (_currentObjectsToFind[_lastTextIdx].isFound)
			{
				_currentObjectsToFind[_lastTextIdx].HideFocusAnimated(onOtfHide.name);
			}
		}

		/// <summary>
		/// Remembers the clicked object so that later presses close its photo, then nudges its
		/// onClickSprite so the sprite's half-extents fit inside the main camera's frustum.
		/// </summary>
		public void OnOtfClick(ObjectToFind otf)
		{
			_lastFound = otf;
			AudioSourceExtended.Play(transform.position, onFoundSfxKey);

			// if object is inside camera's viewport then do nothing
			// else move it back into viewport
			Plane[] planes = GeometryUtility.CalculateFrustumPlanes(Camera.main);

			tk2dBaseSprite sprite = otf.onClickSprite.GetComponent<tk2dBaseSprite>();
			Bounds bounds = sprite.GetBounds();

			Vector3 offset = Vector3.zero;
			// Unity orders the frustum planes left, right, bottom, top, with normals pointing
			// inward, and distances are taken from the object's own position. For example, with
			// extents.x = 2 and distanceLeft = 0.5, the sprite shifts 1.5 inward along the left
			// normal.
			float distanceLeft = planes[0].GetDistanceToPoint(otf.transform.position);
			float distanceRight = planes[1].GetDistanceToPoint(otf.transform.position);
			float distanceBottom = planes[2].GetDistanceToPoint(otf.transform.position);
			float distanceTop = planes[3].GetDistanceToPoint(otf.transform.position);

			// Left and right exclude each other; a vertical correction is added on top of the
			// horizontal one.
			if (distanceLeft < bounds.extents.x)
			{
				offset = planes[0].normal * (bounds.extents.x - distanceLeft);
			} else if (distanceRight < bounds.extents.x)
			{
				offset = planes[1].normal * (bounds.extents.x - distanceRight);
			}

			if (distanceBottom < bounds.extents.y)
			{
				offset += planes[2].normal * (bounds.extents.y - distanceBottom);
			} else if (distanceTop < bounds.extents.y)
			{
				offset += planes[3].normal * (bounds.extents.y - distanceTop);
			}
			
			if (offset.sqrMagnitude == 0f) return;

			otf.onClickSprite.transform.position += offset;
		}

		/// <summary>
		/// Turns the photo's collider off so it cannot be clicked twice, then advances the HUD to
		/// its next message.
		/// </summary>
		public void OnOtfFocusClicked(ObjectToFind otf)
		{
            otf.onClickSprite.GetComponent<BoxCollider>().enabled = false;
#pragma warning disable
			(UI_HUD.current as HUD_Hill).NextMessage();
#pragma warning restore
        }

		public void OnOtfFocusShown(ObjectToFind otf)
		{
			// Ignored when no photo is open.
			if (_lastFound == null)
			{
				return;
			}
			
			AudioSourceExtended.Play(transform.position, onShowPhotoSfxKey);

            otf.onClickSprite.GetComponent<BoxCollider>().enabled = true;
            // Re-enables the photo's collider and moves the sprite under the object's parent.
            otf.onClickSprite.transform.parent = otf.transform.parent;
        }

		public override void OnClickEmptySpace ()
		{
			base.OnClickEmptySpace ();
			// An empty-space click closes an open photo along the same path as clicking the photo
			// itself.
			if (_lastFound == null) return;

			OnOtfFocusClicked(_lastFound);
		}

		protected override void OnPressCallback (GameObject target)
		{
			// Presses over UI are ignored; otherwise a press while a photo is open closes it.
			if (UICamera.isOverUI) return;
			_lastPress_ClosePhoto = _lastFound != null;

			if (!_lastPress_ClosePhoto) return;
			OnClickEmptySpace();
		}

		protected override void OnClickCallback(GameObject target)
		{
			// Only clicks that hit no object, are not over UI and did not close a photo count as
			// wrong-place clicks.
			if (target != null || UICamera.isOverUI) return;
			if (_lastPress_ClosePhoto) return;
			OnClickWrongPlace();
		}

		/// <summary>
		/// On TM_TimeTransition message handler
		/// </summary>
		/// <param name="onTransition">If set to <c>true</c> on transition.</param>
		public void OnTimeTransitionMode(bool onTransition)
		{
#pragma warning disable
			// Locks the HUD while a time transition runs and deactivates the current object; both
			// are released when onTransition turns false.
			if (UI_HUD.current != null)
			{
				(UI_HUD.current as HUD_Hill).OnTimeTransitionLock(onTransition);
			}
#pragma warning restore

			SetCurrentOTFActive(!onTransition);
		}

		public void OnNextText(string key)
		{
			// An empty or null key means no riddle remains, so ValidateState then accepts the
			// state change below.
			_noTextKey = string.IsNullOrEmpty(key);
			SceneManager.SetState(GameState.FindObjects_AllObjectsAreFound, null, null);
		}

		protected override void OnObjectClick(ObjectToFind clickedObject)
		{
			// Matches the clicked object by caption at the first equal index, makes that index
			// current, and reports a "<caption>_solved" key with the running total to the HUD
			// before the base class handles the click.
			for (int i = 0; i < _textKeys.Length; i++)
			{
				if (_currentObjectsToFind[i].caption == clickedObject.caption)
				{
					_lastTextIdx = i;
					_solved++;
#pragma warning disable
					(UI_HUD.current as HUD_Hill).MarkRiddleAsSolved(string.Format("{0}_solved", _textKeys[i]), _solved, _currentObjectsToFind.Length);
#pragma warning restore
					break;
				}
			}
			base.OnObjectClick(clickedObject);
		}

		protected override void ScenePreprocessHandler ()
		{
			base.ScenePreprocessHandler ();
		}
		
		protected override void ScenePostprocessHandler ()
		{
			base.ScenePostprocessHandler ();
		}

		protected override SceneType GetSceneTypeHandler ()
		{
			return SceneType.Hill;
		}

		protected override bool ValidateState (GameState state)
		{
			if (state == GameState.FindObjects_AllObjectsAreFound)
			{
				// Only allowed once OnNextText has received an empty key.
				return _noTextKey;
			}
			return base.ValidateState(state);
		}
		
		protected override void SetStateHandler (GameState state, System.Action[] actions, object[] args)
		{
			base.SetStateHandler(state, actions, args);

			switch (state)
			{
				case GameState.PastChanging_TimeTransition:
				{
					// Deactivates all objects and plays the in animation; this needs
					// timeEffectCameraAnim, which is set only under hasTimeRewindAtBeginning.
					// args[0] must be a TimeType, and actions[0] is passed to TM_Timer.changeTime
					// as its completion callback. The effect runs forward when the target is
					// Present.
					foreach (ObjectToFind otf in _currentObjectsToFind)
					{
						otf.SetToActiveToFind(false);
					}

					timeEffectCamera.enabled = true;
					timeEffectCameraAnim.Play(0, AnimationExt.Mode.StopOthers, timeEffectCameraAnimationIn, AnimationExt.Direction.Forward, null, null, GameManager.GameplayTime, GameManager.GameplayDeltaTime);

					TimeType timeType = (TimeType) args[0];
					this.ShowTimeEffect(timeType == TimeType.Present);
					TM_Timer.changeTime(timeType, actions[0]);
					UI_HUD.current.SetState(state, null);
					break;
				}
				case GameState.FindObjects_LookingForObjects:
				{
					// Blocks every object, wires its click callbacks and copies its caption into
					// _textKeys so the indices line up, then asks the HUD for the first message.
					_solved = 0;
					_textKeys = new string[_currentObjectsToFind.Length];
					for (int i = 0; i < _currentObjectsToFind.Length; i++)
					{
						_currentObjectsToFind[i].isBlocked = true;
						_currentObjectsToFind[i].onClick = OnOtfClick;
						_currentObjectsToFind[i].onClickEnd = OnOtfFocusShown;
						_currentObjectsToFind[i].onFocusClick = OnOtfFocusClicked;
						_textKeys[i] = _currentObjectsToFind[i].caption;
					}
#pragma warning disable
					(UI_HUD.current as HUD_Hill).NextMessage();
#pragma warning restore
					break;
				}
				default: break;
			}
		}
		#endregion

		/// <summary>
		/// Passes a callback as actions[0] and polls each frame until TM_Timer.changeTime calls it,
		/// so the caller can wait for the transition to finish.
		/// </summary>
		IEnumerator SetTime(TimeType time)
		{
			bool timeChanged = false;

			SceneManager.SetState(GameState.PastChanging_TimeTransition, new System.Action[] { () => { timeChanged = true; } }, new object[] { time });
			
			while (!timeChanged) yield return null;
		}

		/// <summary>
		/// Returns at once if the Diary help was shown before. Otherwise it hooks clicks to close
		/// the help, places it 8 units above the HUD diary, pauses the game while the help is open,
		/// and waits until it closes before unhooking the click handler.
		/// </summary>
		IEnumerator ShowDiaryHelp()
		{
			Debug.Log("Show help Diary");
			if (SceneManager.HelpIsShown("Diary"))
			{
				yield break;
			}
			Debug.Log("Show");

            InputDispatcher.instance.onClickCallback += CloseHelpOnClick;

            bool helpShown = false;
			this.SetHelpPosition("Diary", (UI_HUD.current as HUD_Base).diary.transform.position + Vector3.up * 8);
			ShowHelps(new[] {"Diary"}, false,
				() => {
					GamePause.SetActive(true);
				},
				() => {
					GamePause.SetActive(false);
					helpShown = true;
				});

			while (!helpShown) yield return null;

            InputDispatcher.instance.onClickCallback -= CloseHelpOnClick;
        }

		/// <summary>
		/// Same flow as ShowDiaryHelp, except that the help is moved to the GUI camera instead of
		/// being placed above the diary.
		/// </summary>
		IEnumerator ShowParallaxHelp()
		{
			if (SceneManager.HelpIsShown("Parallax"))
			{
				yield break;
			}

            InputDispatcher.instance.onClickCallback += CloseHelpOnClick;

			bool helpShown = false;
			this.MoveHelpToGUICamera("Parallax");
			ShowHelps(new[] {"Parallax"}, false,
				() => {
					GamePause.SetActive(true);
				},
				() => {
					GamePause.SetActive(false);
					helpShown = true;
				});

			while (!helpShown) yield return null;

            InputDispatcher.instance.onClickCallback -= CloseHelpOnClick;
        }

        void CloseHelpOnClick(GameObject target)
        {
            CloseCurrentHelp();
        }

        /// <summary>
        /// The diary help, the OnStart message and the switch to the past run only when the level
        /// starts with a rewind; the quest message, the optional parallax help, the object phase
        /// and the end message always follow, in that order.
        /// </summary>
        protected override IEnumerator SceneWorkFlow()
		{
			if (hasTimeRewindAtBeginning)
			{
				yield return StartCoroutine(ShowDiaryHelp());

				yield return StartCoroutine(ShowQMsg("OnStart"));

				yield return StartCoroutine(SetTime(TimeType.Past));
			}
			
			yield return StartCoroutine(ShowQMsg("OnQuest"));
			if (ParallaxScript.Instance.useParallax)
			{
				yield return StartCoroutine(ShowParallaxHelp());
			}
			
			yield return StartCoroutine(SetOTFs(false, OTFType.Nulled));
			yield return StartCoroutine(ShowQMsg("OnEnd"));
		}
	}
}
