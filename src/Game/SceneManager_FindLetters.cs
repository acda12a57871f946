/*
 * Runs a find-objects scene followed by a phrase-building phase. SceneWorkFlow first repeats the
 * base flow: start message, object search, found message. It then fades out, stops ambience and
 * music, fades back in, and opens a Screen_Mind loaded with localized text, waiting until that
 * screen reports completion. While the state is FindLetters_MakingWords, Esc is forwarded to the
 * mind screen, pause requests are not passed to the base, and the technical skip auto-completes
 * the sentence. One-time help bubbles appear when a "letters" group becomes a target and when the
 * mind screen opens; each hooks clicks so that any click closes the help.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using static UI_Delegates;

namespace Game
{
    public class SceneManager_FindLetters : SceneManager_FindObjects
    {
        /// <summary>
        /// Assigned only by ShowScreenMind, so it stays null until the mind phase starts; OnEsc and
        /// OnSkip_Technical rely on it once the state is FindLetters_MakingWords.
        /// </summary>
        private Screen_Mind _screenMind;
        /// <summary>
        /// Combined with the scene prefix by GameManager.MakeKey_UseScenePrefixKey to look up the
        /// phrase text shown on the mind screen.
        /// </summary>
        public string textKey = string.Empty;

        /// <summary>
        /// Played in addition to the base found-object sound when a clicked object is the "letters"
        /// group.
        /// </summary>
        [AudioKeySelectorAttribute("")]
        public string onFoundLetterSfxKey = string.Empty;

        #region private methods

        /// <summary>
        /// Accepts only ASCII letters, so accented or non-Latin characters and digits return false.
        /// </summary>
        private bool IsLetter(char ch)
        {
            return ( ((ch >= 'a') && (ch <= 'z')) || ((ch >= 'A') && (ch <= 'Z')) );
        }

        /// <summary>
        /// Stops at the first letter found; an empty string returns false.
        /// </summary>
        private bool ContainsLetter(string s)
        {
            foreach (char ch in s)
            {
                if (IsLetter(ch))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the text unchanged; ShowScreenMind routes the localized text through it before
        /// passing it to the screen.
        /// </summary>
        private string PreprocessText(string src)
        {
            return src;
        }

        /// <summary>
        /// The screen is stored and its onComplete subscribed before the state switches to
        /// FindLetters_MakingWords, so Esc and skip handling in that state always find a screen.
        /// MindScene passes the callback that ends its wait loop.
        /// </summary>
        public void ShowScreenMind(VoidDelegate onComplete)
        {
            _screenMind = GUIManager.OpenScreen<Screen_Mind>(null);
            _screenMind.onComplete += onComplete;

            string text = TextInterface.Get(GameManager.MakeKey_UseScenePrefixKey(textKey));
            text = PreprocessText(text);

            _screenMind.SetData(text);
            SceneManager.SetState(GameState.FindLetters_MakingWords, null, null);
        }

        /// <summary>
        /// Frees assets that nothing references any more, after the level objects have been
        /// destroyed.
        /// </summary>
        private void UnloadUnused()
        {
            Resources.UnloadUnusedAssets();
        }

        #endregion // private methods

        #region SceneManager_FindObjects

        /// <summary>
        /// The parallax GameObject is captured before CleanupParallax, because the cleanup may
        /// clear ParallaxScript.Instance and the object could then no longer be reached.
        /// </summary>
        public override void DestroyLevelImmediately()
        {
            base.DestroyLevelImmediately();

            var go = ParallaxScript.Instance.gameObject;
            CleanupParallax();
            GameObject.Destroy(go);

            // Waits 2 seconds of unscaled time, so game pause or time scale does not delay the
            // unload; UnloadUnused is given in both of the last two callback slots.
            Waiter.Run(gameObject,
                    "WaitBeforeUnload",
                    2f,
                    GameManager.UnscaledTime,
                    GameManager.UnscaledDeltaTime,
                    null,
                    UnloadUnused,
                    UnloadUnused);
        }

        public override void ResetAllObjectsStates()
        {
            base.ResetAllObjectsStates();
        }

        protected override void CreateListOfOTF(List<OTFType> availableTypes)
        {
            base.CreateListOfOTF(availableTypes);
        }

        /// <summary>
        /// Esc is forwarded to the mind screen only while words are being made and only once the
        /// screen exists.
        /// </summary>
        public override void OnEsc()
        {
            base.OnEsc();

            if(_currentState != GameState.FindLetters_MakingWords)
                return;

            if(_screenMind == null) 
                return;

            _screenMind.OnEsc();
        }

        /// <summary>
        /// In FindLetters_MakingWords the pause request is ignored entirely; in every other state
        /// it is handled by the base.
        /// </summary>
        protected override void OnGamePause(bool isActive)
        {
            if(_currentState != GameState.FindLetters_MakingWords)
            {
                base.OnGamePause(isActive);
                return;
            }
        }

        /// <summary>
        /// The base runs first, playing the generic found sound and possibly switching to
        /// FindObjects_AllObjectsAreFound; the letter sound is added only for the group captioned
        /// "letters".
        /// </summary>
        protected override void OnObjectClick(ObjectToFind clickedObject)
        {
            base.OnObjectClick(clickedObject);

            if(clickedObject.type == OTFType.Group &&
               clickedObject.caption.Equals("letters"))
            {
                AudioSourceExtended.Play(transform.position, onFoundLetterSfxKey, 1, false, false, false, false);
            }
        }

        protected override void OnChangeQuestState()
        {
            base.OnChangeQuestState();
        }

        /// <summary>
        /// GetNewObjectToFind calls this with null when no candidate remains; that case returns
        /// before the base or the help check run.
        /// </summary>
        protected override void OnGetNewOTF(ObjectToFind otf)
        {
            if(otf == null) 
                return;

            base.OnGetNewOTF(otf);

            if(otf.type == OTFType.Group &&
               otf.caption.Equals("letters"))
            {
                // Shows the letters help the first time a "letters" group is handed out as a
                // target.
                StartCoroutine(ShowFindLettersHelp());
            }
        }

        #endregion // SceneManager_FindObjects

        #region SceneManager

        protected override void InitHandler()
        {
            base.InitHandler();
        }

        protected override void CleanupHandler()
        {
            base.CleanupHandler();
        }

        protected override void ScenePreprocessHandler()
        {
            base.ScenePreprocessHandler();
        }

        protected override void ScenePostprocessHandler()
        {
            base.ScenePostprocessHandler();
        }

        protected override SceneType GetSceneTypeHandler()
        {
            return SceneType.FindLetters;
        }

        /// <summary>
        /// The base handles the find-objects states; this override only switches the HUD into the
        /// word-making layout.
        /// </summary>
        protected override void SetStateHandler(GameState state, System.Action[] actions = null, params object[] args)
        {
            base.SetStateHandler(state, actions, args);

            switch(state)
            {
                case GameState.FindLetters_MakingWords:
                    UI_HUD.current.SetState(state);
                    break;
            }
        }

        #endregion // SceneManager

        #region SceneWorkFlow

        /// <summary>
        /// Skips everything if this help was shown before. The game is paused while the bubble is
        /// up, and the click hook is removed only after the close callback has set helpShown.
        /// </summary>
        private IEnumerator ShowFindLettersHelp()
        {
            if(SceneManager.HelpIsShown("FindLetters"))
                yield break;

            InputDispatcher.instance.onClickCallback += CloseHelpOnClick;
            var helpShown = false;
            // Places the bubble 8 units above the HUD's find grid.
            var pos = (UI_HUD.current as HUD_FindObjects).GridFindPosition() + Vector3.up * 8;

            SetHelpPosition("FindLetters", pos);
            ShowHelps(new[] {"FindLetters"}, false, 1f, ()=>
                {
                    GamePause.SetActive(true);
                }, ()=>
                {
                    GamePause.SetActive(false);
                    helpShown = true;
                });
                   
            while(!helpShown)
            {
                yield return null;
            }

            InputDispatcher.instance.onClickCallback -= CloseHelpOnClick;
        }
        
        /// <summary>
        /// Unlike the letters help, this one does not pause the game. It is moved to the GUI camera
        /// so it is shown with the mind screen's UI.
        /// </summary>
        private IEnumerator ShowPutInMindHelp()
        {
            if(SceneManager.HelpIsShown("PutInMind"))
                yield break;

            InputDispatcher.instance.onClickCallback += CloseHelpOnClick;
            var helpShown = false;

            MoveHelpToGUICamera("PutInMind");
            ShowHelps(new[] { "PutInMind" }, false, 1f, null, ()=>
            {
                helpShown = true;
            });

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
        /// The mind screen opens before the help is shown. If the phrase is solved while the help
        /// is still up, the final loop exits at once.
        /// </summary>
        private IEnumerator MindScene()
        {
            var phraseSolved = false;

            ShowScreenMind(()=>
            {
                phraseSolved = true;
            });

            yield return StartCoroutine(ShowPutInMindHelp());

            while(!phraseSolved)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Repeats the base flow's three steps, then leaves the hidden-object scene: fade out, stop
        /// ambience and music, fade in, and wait for the phrase.
        /// </summary>
        protected override IEnumerator SceneWorkFlow()
        {
            yield return StartCoroutine(ShowQMsg("Start"));
            yield return StartCoroutine(SetOTFs(true, OTFType.Default));
            yield return StartCoroutine(ShowQMsg("Found"));
            yield return StartCoroutine(GameManager.FadeSceneOut(null));

            // The ambience reference is cleared after stopping.
            if(_ambienceSrc != null)
            {
                _ambienceSrc.Stop();
                _ambienceSrc = null;
            }

            MusicManager.Instance.Stop(musicFadeOutTime);

            GameManager.FadeSceneIn();

            yield return StartCoroutine(MindScene());
        }

        #endregion // SceneWorkFlow

        #region TechnicalMode

        /// <summary>
        /// Adds the word-making phase to the states in which the base shows the skip button.
        /// </summary>
        protected override bool ShowSkipButton_Technical()
        {
            return base.ShowSkipButton_Technical() ||
                   (_currentState == GameState.FindLetters_MakingWords);
        }

        /// <summary>
        /// In the word-making phase, auto-completion is applied at most 5 times, stopping as soon
        /// as the sentence is fully correct. States other than the two listed do nothing.
        /// </summary>
        protected override void OnSkip_Technical()
        {
            switch(_currentState)
            {
                case GameState.FindObjects_LookingForObjects:
                    base.OnSkip_Technical();
                    break;
                case GameState.FindLetters_MakingWords:
                    int i = 5;
                    while(!_screenMind.sentence.AllCorrect() && i > 0)
                    {
                        --i;
                        _screenMind.AutoCompletion();
                    }
                    break;
            }

        }

        #endregion // TechnicalMode
    }
}
