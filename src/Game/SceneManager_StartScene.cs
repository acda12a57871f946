/*
 * Runs the title scene. On SceneStarted it goes to Logo when GameManager.ShowLogo is set and to
 * Menu otherwise. Logo starts music and plays the logo screen, and when that finishes the flag is
 * cleared and Menu begins. Menu pans the parallax view to a focus object, then hands the view to
 * ParallaxFlow for cursor-driven drift and enables the cursor after a delay. Play only flags the
 * scene to close; SceneWorkFlow waits for that flag and then arranges to record which scene plays
 * next.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

namespace Game
{
    public class SceneManager_StartScene : SceneManager
    {
        public float speedCoefOnFocus = 1f;
        public float focusTime = 1f;
        public float enableCursorDelay = 1f;
        public Transform focusObjectAtStart;
		public float parallaxFlowCoef = 0.4f;
        public float pellaRaLogoDuration = 2f; 

        GameManager.PlayableScene[] _cachedScenes = new GameManager.PlayableScene[0];
        /// <summary>
        /// Scene index chosen from the menu; -1 means none was chosen, so the finished-scene count
        /// is stored instead.
        /// </summary>
        int _selectedScene = -1;
        /// <summary>
        /// Keeps ParallaxFlow looping; InitHandler and CleanupHandler clear it to stop the loop.
        /// </summary>
        bool _canFlowFree = false;
        bool _needClose = false;
        /// <summary>
        /// PlayMusic does nothing until Logo or Menu sets this.
        /// </summary>
        bool _canPlayMusic = false;

        public void Play()
        {
            _selectedScene = -1;
            CloseScene();
        }

        public void Play(int index)
        {
            _selectedScene = index;
            CloseScene();
        }

        public void Exit()
        {
            GameManager.QuitGame();
        }

        void CloseScene()
        {
            _needClose = true;
        }

        void OnFocusEnd()
        {
            StartCoroutine(ParallaxFlow());
        }

		/// <summary>
		/// Clearing ShowLogo sends later SceneStarted entries straight to Menu.
		/// </summary>
		void OnLogoOpenFinished()
		{
            GameManager.ShowLogo = false;
			
			GUIManager.CloseScreen<Screen_Logo>();

            SceneManager.SetState(GameState.Menu);
		}

        void EnableCursor()
        {
            UI_Cursor.enable = true;
        }

        protected override void PlayMusic()
        {
            if (_canPlayMusic == false)
                return;

            base.PlayMusic();
        }

        protected override void InitHandler()
        {
            ParallaxScript.Init();
            QuestManager.Init();
            TM_Timer.Init();

            _cachedScenes = GameManager.ScenesOrdered;
            _selectedScene = -1;

            _canFlowFree = false;
            _canPlayMusic = false;
        }

        protected override void CleanupHandler()
        {
            _canFlowFree = false;

            ParallaxScript.Cleanup();
        }

        protected override void ScenePreprocessHandler()
        {

        }

        protected override void ScenePostprocessHandler()
        {
            QuestManager.Cleanup();
        }

        protected override SceneType GetSceneTypeHandler()
        {
            return (SceneType.StartScene);
        }

        protected override void SetStateHandler(GameState state, Action[] actions, object[] args)
        {
            switch (state)
            {
                case GameState.SceneStarted:
                    UI_Cursor.enable = false;
                    if (GameManager.ShowLogo)
                    {
                        SceneManager.SetState(GameState.Logo);
                    }
                    else
                    {
                        SceneManager.SetState(GameState.Menu);
                    }
                    break;

				// The wait ends FadeOutDuration before the logo animation does, so
				// CallFakeCloseOpen runs at that point.
				case GameState.Logo:
					_canPlayMusic = true;
					PlayMusic();
					
					Screen_Logo screenLogo = GUIManager.OpenScreen<Screen_Logo>(OnLogoOpenFinished);
					UI_HUD.current.ToPanel(screenLogo);

					Waiter.Run(gameObject,
                    "WaitForStartFadingOutLogo",
                    screenLogo.animationIn.length - GameManager.FadeOutDuration,
					GameManager.Time,
					GameManager.DeltaTime,
                    null,
                    CallFakeCloseOpen);

					UI_HUD.current.SetState(GameState.Logo);
					break;

				case GameState.Menu:
					// Music may already be running from Logo; it is started here only when it is
					// not.
					if(MusicManager.isPlaying == false)
					{
						_canPlayMusic = true;
						PlayMusic();
					}
					
					ParallaxScript.Instance.MoveToTarget(focusObjectAtStart, speedCoefOnFocus);
                    
                    // After focusTime, OnFocusEnd starts the free parallax flow; it fills both
                    // callback slots.
                    Waiter.Run(gameObject, "WaitForFocus",
                        focusTime,
                        GameManager.Time,
                        GameManager.DeltaTime,
                        null,
                        OnFocusEnd,
                        OnFocusEnd);

                    UI_HUD.current.SetState(GameState.Menu);

                    Waiter.Run(gameObject, "WaitForEnableCursor",
                        enableCursorDelay,
					GameManager.Time,
					GameManager.DeltaTime,
                        null,
                        EnableCursor);
                    break;
            }
        }

        /// <summary>
        /// Each frame turns cursor movement into a parallax target. Pixel movement is scaled by
        /// slideLength over the screen size and divided by dpi. The target is clamped to plus or
        /// minus the max offset, and the view covers parallaxFlowCoef of the remaining gap per
        /// frame. At 0.4, a gap of 10 becomes 6, then 3.6.
        /// </summary>
        IEnumerator ParallaxFlow()
        {
            _canFlowFree = true;

            Vector2 currentOffset = ParallaxScript.GetOffset();
            Vector2 targetOffset = currentOffset;

            while (_canFlowFree)
            {
                Vector2 prevPos = UI_Cursor.PositionFromCenter;

                yield return null;

				// Cleanup can clear the flag during the yield; leaving here avoids touching
				// ParallaxScript after its Cleanup.
				if (_canFlowFree == false)
					yield break;

                Vector2 delta = UI_Cursor.PositionFromCenter - prevPos;

                delta.x *= ParallaxScript.Instance.slideLength.x / Screen.width;
                delta.y *= ParallaxScript.Instance.slideLength.y / Screen.height;

                delta /= Screen.dpi;

                targetOffset += delta;

                Vector2 maxOffset = ParallaxScript.GetMaxOffset();
                targetOffset.x = Mathf.Clamp(targetOffset.x, -maxOffset.x, maxOffset.x);
                targetOffset.y = Mathf.Clamp(targetOffset.y, -maxOffset.y, maxOffset.y);

                currentOffset = ParallaxScript.GetOffset();

                ParallaxScript.SetOffset(currentOffset + (targetOffset - currentOffset) * parallaxFlowCoef);
            }
        }

        /// <summary>
        /// Once closing is requested, registers the scene-end handler that stores the next scene:
        /// the selected index, or ProfileManager.FinishedScenes when none was chosen.
        /// </summary>
        protected override IEnumerator SceneWorkFlow()
        {
            while (_needClose == false)
            {
                yield return null;
            }
            
            onSceneEndFinished += () =>
                    {
                        if (_selectedScene >= 0)
                        {
                            ProfileManager.LastPlayedScene = _selectedScene;
                        }
                        else
                        {
                            ProfileManager.LastPlayedScene = ProfileManager.FinishedScenes;
                        }
                    };
        }
    }
}
