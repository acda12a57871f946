/*
 * Serves as the base scene manager for mini-games, holding the score, the pause and end-menu
 * objects and a MiniGameState. Its coroutine flow shows a "Start" quest message, then waits for a
 * subclass to call onComplete, onEnd or onClose. A completion or a failure shows a "Complete" or
 * "Fail" message whose buttons either end the flow or call Replay, while closing opens the main
 * menu. PauseUpdate and EndGameUpdate turn keys and mouse raycasts against colliders named "yes",
 * "no" and exitName into calls to virtual hooks. The technical skip forces EndGame and reports a
 * completion.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Game
{
	public class SceneManager_MiniGames : SceneManager 
	{
		public GameObject exitObj;
		public GameObject buttonYes;
		public GameObject buttonNo;
		public GameObject gameOverObj;
		public GameObject buttonExit;
		public tk2dTextMesh scoreText;
		public tk2dTextMesh scoreBestText;
		protected string helpName;
		protected bool selectYes;
		protected bool exitActive;
		protected int score;
		protected int scoreBest;
		protected MiniGameState state;
		protected string exitName;
		/// <summary>
		/// Only read in this class, through ReplaysCount.
		/// </summary>
		protected int replayCount;

		/// <summary>
		/// Virtual, so a subclass can react to state changes; OnSkip_Technical and PauseUpdate set
		/// the state through this property.
		/// </summary>
		public virtual MiniGameState State
		{
			get{ return state;}
			set{ state = value;}
		}
		
		public int ReplaysCount
		{
			get
			{
				return replayCount;
			}
		}
		/// <summary>
		/// Assigned to the message data's onValidateSkip so the quest message can ask whether
		/// skipping is allowed.
		/// </summary>
		protected virtual bool CanSkip()
		{
			return true;
		}
		/// <summary>
		/// Finds the first quest message whose key matches, shows it, and waits for any of its
		/// buttons. When no message has the key, all three flags are set, so every callback that
		/// was supplied runs at once.
		/// </summary>
		protected IEnumerator ShowQMsg(string key, Action onNext, Action onSkip, Action onReplay)
		{
			MessageDataMap_Quest[] questMessages = FindObjectOfType<MessagesDataBase>().questMessages;
			
			Message_Quest message = null;
			MessageData_Quest mdb = null;

			bool messageNextBtn = false;
			bool messageSkipBtn = false;
			bool messageReplayBtn = false;

			foreach (MessageDataMap_Quest _message in questMessages)
			{
				if (_message.key == key)
				{
					mdb = _message.message;
					break;
				}
			}
			// The handlers only raise local flags; the loop below waits on those flags, and the
			// message's callbacks are cleared once one of them fires.
			if (mdb != null)
			{
				mdb.onValidateSkip = CanSkip;
				message = UI_HUD.current.ShowMessageQuest(mdb);
				message.onNext = () => { messageNextBtn = true; };
				message.onSkip = () => { messageSkipBtn = true; };
				message.onReplay = () => { messageReplayBtn = true; };
			} else
			{
				messageNextBtn = true;
				messageSkipBtn = true;
				messageReplayBtn = true;
			}
			
			while (!messageNextBtn && !messageSkipBtn && !messageReplayBtn)
			{
				yield return null;
			}
			
			if (message != null)
			{
				message.onNext = null;
				message.onSkip = null;
				message.onReplay = null;
			}
			if (mdb != null)
			{
				mdb.onValidateSkip = CanSkip;
			}
			
			// Callbacks run in the order next, skip, replay, and each runs only if its flag is set
			// and a callback was supplied.
			if (messageNextBtn && onNext != null)
			{
				onNext();
			}
			
			if (messageSkipBtn && onSkip != null)
			{
				onSkip();
			}
			
			if (messageReplayBtn && onReplay != null)
			{
				onReplay();
			}
			yield return null;
		}

		/// <summary>
		/// Hides each assigned menu object by setting its alpha to 0; unassigned fields are
		/// skipped.
		/// </summary>
		public virtual void InitObjs()
		{
			if (exitObj != null)
			{
				exitObj.SetAlpha(0f);
			}
			if (buttonYes != null)
			{
				buttonYes.SetAlpha(0f);
			}
			if (buttonNo != null)
			{
				buttonNo.SetAlpha(0f);
			}
			if (gameOverObj != null)
			{
				gameOverObj.SetAlpha(0f);
			}
			if (buttonExit != null)
			{
				buttonExit.SetAlpha(0f);
			}
		}

		public override void OnEsc()
		{
			base.OnEsc();
		}

		public Action onComplete;

		public Action onEnd;

		public Action onClose;

		public virtual void SetData()
		{
		}

		/// <summary>
		/// Reports the best score rather than the current one.
		/// </summary>
		public override int GetScore()
		{
			return scoreBest;
		}

		public virtual void Replay()
		{
		}

		/// <summary>
		/// Escape returns to Game. The left arrow selects yes and the right arrow selects no, and
		/// Enter or keypad Enter confirms the current choice. Hovering a collider named "yes" or
		/// "no" selects it, and releasing the mouse button over it confirms it through
		/// NoYesClickPause.
		/// </summary>
		protected virtual void PauseUpdate()
		{
			Ray _ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				State = MiniGameState.Game;
			}
			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				NoYesSelect(true);
			}
			if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				NoYesSelect(false);
			}
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
			{
				NoYesClickPause(selectYes);
			}
			RaycastHit _hit;
			if (Physics.Raycast(_ray, out _hit))
			{
				if (_hit.collider.name == "yes")
				{
					NoYesSelect(true);
					if (Input.GetMouseButtonUp(0))
					{
						NoYesClickPause(true);
					}
				}
				
				if (_hit.collider.name == "no")
				{
					NoYesSelect(false);
					if (Input.GetMouseButtonUp(0))
					{
						NoYesClickPause(false);
					}
				}
			}
		}

		/// <summary>
		/// Works like PauseUpdate but confirms through NoYesClickEnd. Escape, or a mouse release
		/// over the collider named exitName, calls ExitActive. Only Return, not keypad Enter,
		/// confirms here.
		/// </summary>
		protected virtual void EndGameUpdate()
		{
			Ray _ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				NoYesSelect(true);
			}
			if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				NoYesSelect(false);
			}
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				ExitActive();
			}
			RaycastHit _hit;
			if (Physics.Raycast(_ray, out _hit))
			{
				if (_hit.collider.name == exitName)
				{
					if (Input.GetMouseButtonUp(0))
					{
						ExitActive();
					}
				}
				
				if (_hit.collider.name == "yes")
				{
					NoYesSelect(true);
					if (Input.GetMouseButtonUp(0))
					{
						NoYesClickEnd(true);
					}
				}
				
				if (_hit.collider.name == "no")
				{
					NoYesSelect(false);
					if (Input.GetMouseButtonUp(0))
					{
						NoYesClickEnd(false);
					}
				}
			}
			if (Input.GetKeyDown(KeyCode.Return))
			{
				NoYesClickEnd(selectYes);
			}
		}

		protected virtual void NoYesSelect(bool yes)
		{
			selectYes = yes;
		}

		protected virtual void NoYesClickPause(bool yes)
		{
		}

		protected virtual void NoYesClickEnd(bool yes)
		{
		}

		protected virtual void ExitActive()
		{
		}
		#region implemented abstract members of SceneManager
		protected override void InitHandler ()
		{
		}
		protected override void CleanupHandler ()
		{
		}
		protected override void ScenePreprocessHandler ()
		{
		}
		protected override void ScenePostprocessHandler ()
		{
		}
		protected override SceneType GetSceneTypeHandler ()
		{
			return SceneType.None;
		}
		protected override void SetStateHandler (GameState state, System.Action[] actions, object[] args)
		{
			switch(state)
			{
				case GameState.MiniGame_Started:
				break;
				case GameState.MiniGame_Finished:
				break;
			}
		}
		#endregion

		/// <summary>
		/// The three callbacks are assigned only after the Start message closes, so they stay null
		/// before then; SetData runs after they exist.
		/// </summary>
		protected override IEnumerator SceneWorkFlow()
		{
			yield return StartCoroutine(ShowQMsg("Start", null, null, null));

			bool gameCompleted = false;
			bool gameEnded  = false;
			bool gameClosed = false;
			onComplete = () => {
				gameCompleted = true;
			};
			onEnd = () => {
				gameEnded = true;
			};
			onClose = () => {
				gameClosed = true;
			};
			
			SetData();

			bool stopProcess = false;
			bool messageShown = false;
			// Each pass waits frame by frame for a flag. messageShown keeps a second message from
			// opening while one is on screen, and because the flags are reset at the end of every
			// pass, a completion or failure that arrives while a message is open is dropped.
			while (!stopProcess)
			{
				while (!stopProcess && !gameCompleted && !gameEnded && !gameClosed)
				{
					yield return null;
				}
				
				if (stopProcess)
				{
					break;
				}
				
				if (gameCompleted && !messageShown)
				{
					messageShown = true;
					// Not awaited: the loop keeps watching while the message is open. Next, or the
					// Skip shown in its place after repeated wins, ends the flow, and replay
					// restarts without leaving.
					StartCoroutine(ShowQMsg("Complete",
								           () => { messageShown = false;
											stopProcess = true; },
					               () => { messageShown = false;
											stopProcess = true; },
					               () => { messageShown = false;
											Replay(); }));

				}
				else if (gameEnded && !messageShown)
				{
					messageShown = true;
					// The Fail message gets no Next callback; skipping ends the flow and
					// increments the player's skip counter, while replay restarts the game.
					StartCoroutine(ShowQMsg("Fail",
					               null,
								           () => { messageShown = false;
											stopProcess = true; ProfileManager.playerStats.skipUsedCount ++; },
					               () => { messageShown = false;
											Replay(); }));
				}
				else if (gameClosed)
				{
					// Closing leaves straight to the main menu, without a message.
					GameManager.OpenMainMenu();
					yield break;
				}
				gameCompleted = false;
				gameEnded = false;
				gameClosed = false;
			}


		}
		protected override bool ShowSkipButton_Technical()
		{
			// Skip is offered only while playing or paused, once the flow has set onComplete after
			// the start message.
			return onComplete != null && (state == MiniGameState.Game || state == MiniGameState.Pause);
		}
		protected override void OnSkip_Technical()
		{
			// Sets EndGame before calling onComplete, which the flow then handles as a win;
			// ShowSkipButton_Technical ensures onComplete is set whenever the skip is offered.
			State = MiniGameState.EndGame;
			onComplete();
		}
	}
}
