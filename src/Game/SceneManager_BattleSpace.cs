/*
 * Runs a vertical-scrolling space shooter mini-game. The State setter switches time scale, cursor
 * and the exit and game-over panels, and Update dispatches on that state. In play, UpdateSpace
 * scrolls two background tiles and four barriers. When the active barrier leaves the bottom, it
 * either brings in another barrier or starts a pending event, which it marks with a negative
 * barrierActive. The spawn coroutines read barrierActive to change their pace. The Score setter
 * raises events every 4000 points and levels every 3000. InitObjs must run before SetData, and
 * Replay stops the coroutines, resets the scene and calls both again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game;


namespace Game
{
	public class SceneManager_BattleSpace : SceneManager_MiniGames
	{
		/// <summary>
		/// Static, so these values are shared across scene instances; InitObjs and Replay move
		/// ship, so it must be assigned before they run.
		/// </summary>
		public static List<BattleSpaceEnemyShip> enemy = new List<BattleSpaceEnemyShip>();
		public static BattleSpaceShip ship;
		/// <summary>
		/// Reset to 1 by SetData and raised by one at each 3000-point crossing in the Score setter.
		/// </summary>
		public static int level = 1;

		/// <summary>
		/// UpdateSpace moves indices 0 to 3, so this must hold at least four barriers; space needs
		/// at least two tiles.
		/// </summary>
		public GameObject[] barriers;
		public GameObject[] space;

		/// <summary>
		/// The Life setter shows entries 0 to Life-1, and Life can reach 3, so at least three icons
		/// are needed.
		/// </summary>
		public GameObject[] lifeObjs;


		public GameObject[] joystickObjs;
		public GameObject buttonFire;
		public GameObject buttonStart;
		public Transform topSpacePos;
		public Transform downSpacePos;
		public Transform leftPos;
		public Transform rightPos;
		public Transform topPos;
		public Transform downPos;

		public AudioSourceExtended onStart;
		public AudioSourceExtended onDanger;
		public AudioSourceExtended onGameOver;


		/// <summary>
		/// Set to a random event by the Score setter and consumed by UpdateSpace once the active
		/// barrier passes the bottom; EventEnd and Replay clear it.
		/// </summary>
		[HideInInspector]
		public BattleSpaceEvent eventType;
	
		/// <summary>
		/// Handles kept so Replay can stop every running spawn and event coroutine before
		/// restarting.
		/// </summary>
		List<Coroutine> coroutines;
		Vector3[] startPosJoystick;
		/// <summary>
		/// Smoothed joystick offset carried between JoysticMove calls.
		/// </summary>
		Vector3 oldJoysticPos;
		float spaceSpeed = 2f; //from the top to the bottom
		float barrierSpeed = 3f;
		/// <summary>
		/// Seconds between regular enemy spawns: it starts at 10 and drops by 1 per level, clamped
		/// to 2..10.
		/// </summary>
		float timeSpawnEnemy;
		float joystickOffset = 0.6f;
		/// <summary>
		/// Accumulates unscaled time to blink the game-over panel every 0.4 s.
		/// </summary>
		float timeFlashingGameOver;

		int spaceActive;  //displayed space
		/// <summary>
		/// Index 0..3 of the barrier being watched, or -1 during asteroid rain and -2 during an
		/// enemy wave.
		/// </summary>
		int barrierActive; //displayed barrier
		int life;

		public override MiniGameState State 
		{
			get { return state; }
			set
			{
				// Update fades the start button to 0 on a press, so any transition out of Start
				// restores it; state is assigned last, so this reads the old state.
				if (state == MiniGameState.Start)
					buttonStart.TweenAlpha(1f, 0.05f, 0f);
				switch (value)
				{
				case MiniGameState.Start:
					UI_Cursor.enable = true;
					// Every non-Game state sets timeScale to 0, which freezes deltaTime movement
					// and the WaitForSeconds coroutines; Game restores 1.
					Time.timeScale = 0f;
					break;
				case MiniGameState.Game:
					Time.timeScale = 1f;
					UI_Cursor.UnlockCursor(true);
					UI_Cursor.enable = false;
					exitObj.SetActive(false);
					gameOverObj.SetActive(false);
					break;
				case MiniGameState.Pause:
					UI_Cursor.UnlockCursor(false);
					UI_Cursor.enable = true;
					Time.timeScale = 0f;
					exitObj.SetActive(true);
					gameOverObj.SetActive(false);
					buttonNo.SetActive(true);
					break;
				case MiniGameState.EndGame:
					UI_Cursor.UnlockCursor(false);
					UI_Cursor.enable = true;
					Time.timeScale = 0f;
					exitObj.SetActive(false);
					gameOverObj.SetActive(true);
					break;
				case MiniGameState.Help:
					UI_Cursor.enable = true;
					Time.timeScale = 0f;
					break;
				}
				state = value;
			}
		}
		public int Life 
		{
			get { return life; }
			set
			{
				// Clamped to 0..3, so the Life++ on level-up never goes past three icons.
				value = Mathf.Clamp(value, 0, 3); 
				if(value <= 0)
				{
                    State = MiniGameState.EndGame;
                    // The completion threshold drops 1000 per replay, e.g. replayCount 2 needs a
                    // score above 3000; the early return leaves life and the icons unchanged.
                    if (this.score > 5000 - 1000 * this.replayCount)
                        this.onComplete.Invoke();
                    else
                    {
                        this.onGameOver.Play();
                        this.onEnd.Invoke();
                    }
                    return;
				}
				for (int i = value; i < lifeObjs.Length; i++)
				{
					lifeObjs[i].SetActive(false);
				}
				for (int i = 0; i < value; i++)
				{
					lifeObjs[i].SetActive(true);
				}


				life = value;
			}
		}
		public int Score
        {
			get { return score; }
			set 
			{
				// The modulo comparison detects crossing a multiple, e.g. 3900 to 4100 gives 3900
				// > 100; the integer Random.Range(1, 3) yields 1 or 2.
				if (score % 4000 > value % 4000)
				{
					eventType = (BattleSpaceEvent)UnityEngine.Random.Range(1, 3);
				}
				if(score % 3000 > value % 3000)
				{
					// A level-up adds a life, raises barrier speed within 3..6 and shortens the
					// enemy spawn interval within 2..10.
					Life++;
					barrierSpeed++;
					barrierSpeed = Mathf.Clamp(barrierSpeed, 3f, 6f);
					level++;
					timeSpawnEnemy--;
					timeSpawnEnemy = Mathf.Clamp(timeSpawnEnemy, 2f, 10f);



				}

				// Broadcasts the gain before the field changes, so the delta is value minus the
				// old score.
				Messenger.Broadcast<string,int>(GameEvent.OnAccumItem.ToString(), "STARSHIPPOINTS", value - score);
				score = value;
				if (ScoreBest < Score)
					ScoreBest = Score;

				scoreText.text = score.ToString();
			}
		}
		public int ScoreBest
        {
			get { return scoreBest; }
			set
			{
				scoreBest = value;
				scoreBestText.text = scoreBest.ToString();
			}
		}


        /// <summary>
        /// Puts the scene into the frozen Start state, places the two tiles and the ship 7 units
        /// above the bottom marker, and refills lives; exitName matches the collider name the Pause
        /// branch tests.
        /// </summary>
        public override void InitObjs()
        {
			base.InitObjs();
			State = MiniGameState.Start;
			spaceActive = 1;
            space[0].transform.position = topSpacePos.position;
            space[1].transform.position = downSpacePos.position;
			ship.transform.position = downPos.position + Vector3.up * 7f;
			Life = 3;
			exitName = "pressed";
		}
		/// <summary>
		/// Starts play: it records the joystick positions, resets difficulty, launches the spawn
		/// coroutines and zeroes the score. On the first run only, it shows the help pages, whose
		/// callbacks switch into Help and back to Game.
		/// </summary>
		public override void SetData()
        {
			onStart.Play();
			State = MiniGameState.Game;
			coroutines = new List<Coroutine>();

			gameOverObj.SetAlpha(1f);
			exitObj.SetAlpha(1f);
			//Joystic
			startPosJoystick = new Vector3[joystickObjs.Length];
			for (int i = 0; i < startPosJoystick.Length; i++)
			{
				startPosJoystick[i] = joystickObjs[i].transform.position;
			}
			//Joystic End

			timeSpawnEnemy =10f;
			barrierSpeed = 3f;
			level = 1;

			barrierActive = 0;
			coroutines.Add(StartCoroutine(AsteroidSpawn()));
			coroutines.Add(StartCoroutine(EnemySpawn()));

			Score = 0;
			if (replayCount == 0)
            {
				MoveHelpToGUICamera("FirstController");
				MoveHelpToGUICamera("Fire");
				MoveHelpToGUICamera("Score");
				MoveHelpToGUICamera("Exit");
				SceneManager.SetHelpParameters("Score", new object[] { 5000 });
				ShowHelps(new string[] { "FirstController", "Fire", "Score", "Exit" }, false, 1f, onHelpShow,onHelpClose);
            }
		}
		/// <summary>
		/// Parks barriers and tiles at y -100, destroys the spawn containers by name, and restores
		/// joysticks and the ship. It then stops the coroutines before InitObjs and SetData start
		/// new ones.
		/// </summary>
		public override void Replay()
        {
            for (int i = 0; i < barriers.Length; i++)
            {
                barriers[i].transform.position = new Vector3(41.4f, -100, 0);
            }
            for (int i = 0; i < space.Length; i++)
            {
                space[i].transform.position = new Vector3(41.4f, -100, 0);
            }
            Destroy(GameObject.Find("Asteroids"));
            Destroy(GameObject.Find("EnemyShips"));
            Destroy(GameObject.Find("Explosions"));
            Destroy(GameObject.Find("Shells"));


            for (int i = 0; i < startPosJoystick.Length; i++)
			{
				joystickObjs[i].transform.position = startPosJoystick[i];
			}
			// Zeroing the field first makes the Score setter see 0 to 0, so no event or level-up
			// fires from the reset; from 3500 it would see 500 > 0.
			score = 0;
			Score = 0;

			ship.gameObject.transform.position = downPos.position;
			eventType = BattleSpaceEvent.None;
			// Each replay lowers the completion threshold in the Life setter and skips the help
			// pages in SetData.
			replayCount++;

			foreach (var item in coroutines)
			{
				if (item != null)
					StopCoroutine(item);
			}
			InitObjs();
			SetData();
		}

		protected override void Update()
        {
			base.Update();
			switch (State)
			{
			case MiniGameState.Start:
				if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space))
				{
					buttonStart.TweenAlpha(0f, 0.05f, 0f);
				}
				break;
			case MiniGameState.Game:
				UpdateSpace();

				if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space))
				{
					buttonFire.TweenAlpha(0f, 0.05f, 0f);
				}
				if (Input.GetMouseButtonUp(0) || Input.GetKeyUp(KeyCode.Space))
				{
					buttonFire.TweenAlpha(1f, 0.05f, 0f);
				}
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					buttonExit.TweenAlpha(0f, 0.05f, 0f);
					State = MiniGameState.Pause;
				}
				if(Input.GetKeyUp(KeyCode.Escape))
				{
					buttonExit.TweenAlpha(1f, 0.05f, 0f);
				}

                //Mouse Lock-Unlock
                Vector3 mousePos = Input.mousePosition;
                // Within Screen.dpi pixels (one inch) of any screen edge, the cursor is locked and
                // then unlocked again.
                if (mousePos.x < Screen.dpi || mousePos.x > Screen.width - Screen.dpi || mousePos.y < Screen.dpi || mousePos.y > Screen.height - Screen.dpi)
                {
                    UI_Cursor.LockCursor();
                    UI_Cursor.UnlockCursor(true);
                }

                break;
			case MiniGameState.Pause:

                if (Input.GetKeyDown(KeyCode.Escape))
				{
					buttonExit.TweenAlpha(0f, 0.05f, 0f);
				}
				if (Input.GetKeyUp(KeyCode.Escape))
				{
					buttonExit.TweenAlpha(1f, 0.05f, 0f);
				}

				// In Pause, clicking the "pressed" collider darkens the exit button on press and
				// resumes Game on release.
				if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0))
				{
					Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					RaycastHit hit;
					if (Physics.Raycast(ray, out hit))
					{
						if (hit.collider.name == "pressed")
						{
							if (Input.GetMouseButtonDown(0))
								buttonExit.TweenAlpha(0f, 0.05f, 0f);
							else
								State = MiniGameState.Game;
						}
					}
					if (Input.GetMouseButtonUp(0))
					{
						buttonExit.TweenAlpha(1f, 0.05f, 0f);
					}
				}

				PauseUpdate();
				break;
			case MiniGameState.EndGame:
				EndGameUpdate();

				// Unscaled time is used because EndGame sets timeScale to 0; subtracting 0.4 keeps
				// any overshoot.
				timeFlashingGameOver += Time.unscaledDeltaTime;
				if (timeFlashingGameOver >= 0.4f)
				{
					gameOverObj.SetActive(!gameOverObj.activeSelf);
					timeFlashingGameOver -= 0.4f;
				}
				break;
			case MiniGameState.Help:
				if (Input.GetMouseButtonUp(0))
					CloseCurrentHelp();
				break;
			}

		}
		/// <summary>
		/// The two tiles move at spaceSpeed and the four barriers at barrierSpeed. When the watched
		/// tile drops below the bottom marker, it is snapped there, the index flips between 0 and
		/// 1, and the other tile goes to the top.
		/// </summary>
		void UpdateSpace()
        {
			for (int i = 0; i < 2; i++)
			{
				space[i].transform.position += Vector3.down * Time.deltaTime * spaceSpeed;
			}
			for (int i = 0; i < 4; i++)
			{
				barriers[i].transform.position += Vector3.down * Time.deltaTime * barrierSpeed;
			}
			if(space[spaceActive].transform.position.y < downSpacePos.position.y)
			{
				space[spaceActive].transform.position = downSpacePos.position;
				spaceActive++;
				if (spaceActive > 1)
					spaceActive = 0;
				space[spaceActive].transform.position = topSpacePos.position;
			}

			// During an event no barrier is watched or recycled until EventEnd restores a valid
			// index.
			if (barrierActive < 0) //Event
				return;
			if(barriers[barrierActive].transform.position.y < downSpacePos.position.y)
			{
				// Instead of bringing in a new barrier, a pending event starts here, and EventEnd
				// is scheduled to finish it.
				if (eventType != BattleSpaceEvent.None)
				{
					if (eventType == BattleSpaceEvent.AsteroidRain)
					{
						onDanger.Play();
						barrierActive = -1;
					}
					else
					{
						if (eventType == BattleSpaceEvent.EnemyWave)
						{
							onDanger.Play();
							barrierActive = -2;
							coroutines.Add(StartCoroutine(EnemySpawnWave()));
						}
					}
					coroutines.Add(StartCoroutine(EventEnd()));
					return;
				}
					


				barrierActive = GetNewBarrier();
				barriers[barrierActive].transform.position = topSpacePos.position;
			}
		}
		/// <summary>
		/// Picks a neighbour of the current barrier from the integer range [max(b-1,0),
		/// min(b+2,4)), excluding b: b=0 gives 1, b=3 gives 2, b=1 gives 0 or 2. It needs b in
		/// 0..3.
		/// </summary>
		int GetNewBarrier()
        {
			int next;
			do
			{
				next = UnityEngine.Random.Range(Mathf.Clamp(barrierActive - 1, 0, 3), Mathf.Clamp(barrierActive + 2, 0, 4));
			} while (next == barrierActive);
			return next;
        }
		#region EventHandlers
		/// <summary>
		/// Moves the smoothed offset toward the input: a delta with sqrMagnitude above 0.05 is
		/// normalized, then scaled by 0.6/5. So input (1,0,0) from zero moves 0.12, and joystick
		/// part i is shifted by offset*0.6*(i+1).
		/// </summary>
		public void JoysticMove(Vector3 move)
        {
			Vector3 newMove = move - oldJoysticPos;
			if (newMove.sqrMagnitude > 0.05f)
				newMove.Normalize();
			newMove *= joystickOffset;
			newMove /= 5;
			newMove += oldJoysticPos;

			oldJoysticPos = newMove;

			for (int i = 0; i < joystickObjs.Length; i++)
			{
				joystickObjs[i].transform.position = startPosJoystick[i] + newMove * joystickOffset * (i + 1);
			}
        }
		private void onHelpShow()
		{
			this.State = MiniGameState.Help;
		}
		private void onHelpClose()
		{
			this.State = MiniGameState.Game;
		}

        #endregion EventHandlers

        #region Coroutines
        /// <summary>
        /// After 4 s, spawns an asteroid unless a wave is running, which waits 1 s instead. Rain
        /// adds 0.4 s, then there are 3*(barrierActive+1) waits of 1–2 s each: barrier 0 gives 3
        /// waits, rain 0, and a wave none.
        /// </summary>
        IEnumerator AsteroidSpawn()
        {
			yield return new WaitForSeconds(4f);
			while (true)
			{
				if (barrierActive != -2)
					BattleSpaceAsteroid.CreateAsteroid();
				else
					yield return new WaitForSeconds(1f);

				if (barrierActive == -1)
					yield return new WaitForSeconds(0.4f);
				// The bound re-reads barrierActive each pass, so an event starting mid-loop cuts
				// the waiting short.
				for (int i = 0; i < (barrierActive+1) * 3; i++)
				{
					yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
				}
			}
        }
		/// <summary>
		/// Regular enemies stop during asteroid rain and come every 1.5 s during a wave.
		/// </summary>
		IEnumerator EnemySpawn()
		{
			yield return new WaitForSeconds(4f);
			while (true)
			{
				if(barrierActive != -1)
					BattleSpaceEnemyShip.CreateEnemyShip();
				if (barrierActive == -2)
					yield return new WaitForSeconds(1.5f);
				else
					yield return new WaitForSeconds(timeSpawnEnemy);
			}
		}
		IEnumerator EnemySpawnWave()
		{
			// A wave is 8 ships spaced 0.4 s apart.
			for (int i = 0; i < 2 * 4; i++)
			{
				BattleSpaceEnemyShip.CreateEnemyShip();
				yield return new WaitForSeconds(0.4f);
			}
		}
		/// <summary>
		/// The event lasts 30 s of scaled time for rain and 15 s otherwise; setting 1 first makes
		/// GetNewBarrier return 0 or 2.
		/// </summary>
		IEnumerator EventEnd()
        {
			if(eventType == BattleSpaceEvent.AsteroidRain)
				yield return new WaitForSeconds(30f);
			else
				yield return new WaitForSeconds(15f);
			barrierActive = 1;
			barrierActive = GetNewBarrier();
			barriers[barrierActive].transform.position = topSpacePos.position;
			eventType = BattleSpaceEvent.None;
		}


		#endregion Coroutines

		#region NoYesMethods
		protected override void NoYesSelect(bool yes)
        {
            base.NoYesSelect(yes);
			buttonYes.SetActive(yes);
			buttonNo.SetActive(!yes);
		}
		/// <summary>
		/// "Yes" closes the mini-game; "no" resumes play.
		/// </summary>
		protected override void NoYesClickPause(bool yes)
		{
			if (yes)
			{
				onClose.Invoke();
			}
			else
			{
				State = MiniGameState.Game;
			}
		}
		/// <summary>
		/// "No" only hides the dialog and leaves the state in EndGame.
		/// </summary>
		protected override void NoYesClickEnd(bool yes)
		{
			if (yes)
			{
				onClose.Invoke();
			}
			else
			{
				exitObj.SetActive(false);
				exitActive = false;
			}
		}
		protected override void ExitActive()
        {
			if (exitActive)
			{
				exitObj.SetActive(false);
				exitActive = false;
			}
			else
			{
				exitObj.SetActive(true);
				exitActive = true;
			}
        }
		#endregion NoYesMethods

		#region SceneLogic
		protected override void InitHandler()
        {
        }
        protected override void CleanupHandler()
        {
        }
        /// <summary>
        /// Prepares the scene in the Start state; SetData is not called here.
        /// </summary>
        protected override void ScenePreprocessHandler()
        {
			InitObjs();
		}
        protected override void ScenePostprocessHandler()
        {
        }
        protected override SceneType GetSceneTypeHandler()
        {
			return SceneType.MiniGame_BattleSpace;
		}

        protected override void SetStateHandler(GameState state, System.Action[] actions, object[] args)
        {
            switch (state)
            {
                case GameState.MiniGame_Started:
                    break;
                case GameState.MiniGame_Finished:
                    break;
            }
        }

        #endregion
	}
}
