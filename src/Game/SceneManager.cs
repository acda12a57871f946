using UnityEngine;
using System.Collections.Generic;

namespace Game
{ 
	public abstract class SceneManager : MonoBehaviour
	{
        public delegate void OnPreprocessFinished();
        public delegate void OnPostprocessFinished();
        public delegate void OnSceneBeginFinished();
        public delegate void OnSceneEndFinished();

        public OnPreprocessFinished onPreprocessFinished;
        public OnPostprocessFinished onPostprocessFinished;
        public OnSceneBeginFinished onSceneBeginFinished;
        public OnSceneEndFinished onSceneEndFinished;

        private static SceneManager _instance;
        protected static SceneManager instance { get { return _instance; }  set { _instance = value; }  }
				
		public static T Instance<T>() 
			where T : SceneManager
		{
			return instance as T;
		}

        public static SceneManager Instance()
        {
            return instance;
        }

        public GameObject sceneRoot;    // главный объект (корень) сцены 
        public float musicDelay;        // задержка музыки

        [AudioKeySelectorAttribute("")]
        public string ambience = "-";   

        public AudioClip[] musicClips = new AudioClip[0];   // клипы музыки

        public float musicFadeOutTime = 1.5f;   // время растворения (исчезновения при вызове Stop()) в случае музыки 
        public float sfxFadeOutTime = 1.5f;     // время растворения в случае звуковых эффектов (шумы)

        // текущее состояние сцены
        protected GameState _currentState = GameState.None;
        public GameState currentState { get { return _currentState; } }

        // готовность сцены
        private bool _isReady = false;

        // Set when SceneEnd starts, so a later end request does not run it a second time.
        private bool _isEnding = false;

        // рабочий процесс сцены
        private Coroutine _workflow;

        // эмбиент
        protected AudioSourceExtended _ambienceSrc;

        // контроллер помощи
        protected HelpContainerNGUI _helpManager;

        // особенности подкласса, используемые в данном классе
        protected abstract void InitHandler();
        protected abstract void CleanupHandler();
        protected abstract void ScenePreprocessHandler();
        protected abstract void ScenePostprocessHandler();
        protected abstract SceneType GetSceneTypeHandler();
        protected abstract void SetStateHandler(GameState state, System.Action[] actions, object[] args);
        // вместо Update; работа под управлением корутин
        protected abstract System.Collections.IEnumerator SceneWorkFlow();

        public static bool IsReady()
        {
            return instance != null && instance._isReady;
        }

        // обработчик паузы игры (должен вызываться через Messenger)
		protected virtual void OnGamePause(bool isActive)
		{
            if (isActive)
            {
                // A timeScale of 0 freezes Time.deltaTime-based logic. Coroutines waiting on
                // scaled time also stall until the pause ends.
                Time.timeScale = 0f;
            }
            else
            {
                Time.timeScale = 1f;
            }
		}

        // инициализация флагов подсказок при входе в сцену
        private static void PreprocessHelp(HelpControllerNGUI.HelpElement help)
        {
            // The stored "show" flag is the inverse of isShown. PostprocessHelp writes it back the
            // same inverted way, so these two must stay symmetric.
            if (ProfileManager.HasPlayer) help.isShown = !ProfileManager.playerStats.GetHelp(help.uniqueID).show;
        }

        // сохранить статус флагов подсказки
        private static void PostprocessHelp(HelpControllerNGUI.HelpElement help)
        {
            if (ProfileManager.HasPlayer) ProfileManager.playerStats.GetHelp(help.uniqueID).show = !help.isShown;
        }

        // активация сцены. вызывается когда сцена уже загружена
        public static void Init()
		{
			instance = FindObjectOfType<SceneManager>();
            instance._isReady = false;

            // подготовка к вызову подсказок
            HelpContainerNGUI.Init();
            HelpControllerNGUI.ProcessHelps(PreprocessHelp);

            // подготовка к отображению сцены
            GUIManager.OnSceneBegin();

            // обработка паузы игровой и взаимодействия
            Messenger.AddListener<bool>(GameEvent.OnPause.ToString(), instance.OnGamePause);
            GamePause.Reset();
            // The lock-then-unlock(false) pair resets the cursor to a known state. The same pair
            // is repeated in Cleanup.
            UI_Cursor.LockCursor();
            // управление курсором активно только если нет GUI
            UI_Cursor.UnlockCursor(false);
            InputDispatcher.canLockCursor = false;
            InputDispatcher.instance.onPressCallback += instance.OnPressCallback;
            InputDispatcher.instance.onClickCallback += instance.OnClickCallback;
            instance.InitHandler();
		}

        // отключение сцены. вызывается когда сцена еще не выгружена
        // вызывается из SceneEnd()
        public static void Cleanup()
        {
            // Unsubscribing mirrors the += in Init. Without it the input dispatcher would keep
            // calling a destroyed scene manager.
            InputDispatcher.instance.onPressCallback -= instance.OnPressCallback;
            InputDispatcher.instance.onClickCallback -= instance.OnClickCallback;
            InputDispatcher.canLockCursor = false;
            instance.CleanupHandler();

            // отслеживание состояний просмотра подсказок
            HelpControllerNGUI.ProcessHelps(PostprocessHelp);
            // ProcessHelps must read the help flags before HelpControllerNGUI.Cleanup clears them,
            // otherwise the seen-state is not saved to the profile.
            HelpControllerNGUI.Cleanup(); // должен вызываться после ProcessHelps

            // подготовка к закрытию сцены  
            GUIManager.OnSceneEnd();

            Waiter.StopAll();
            GamePause.Reset();
            UI_Cursor.LockCursor();
            UI_Cursor.UnlockCursor(false);
            // Messenger.Cleanup also drops the OnPause listener added in Init, so it is not
            // removed separately.
            Messenger.Cleanup();

            instance._isReady = false;
            instance = null;
        }

        // запрос текущего состояния сцены
        public static GameState GetState()
        {
            return instance._currentState;
        }

        // смена состояния
        public static void SetState(GameState state, System.Action[] actions = null, params object[] args)
        {
            // ValidateState can reject the change. In that case no broadcast is sent and
            // _currentState stays as it was.
            if (!instance.ValidateState(state)) return;

            // Listeners get the new state before _currentState is updated, so GetState() still
            // returns the old state inside those listeners.
            Messenger.Broadcast<GameState>(GameEvent.OnSetState.ToString(), state);

            instance._currentState = state;
            instance.SetStateHandler(state, actions, args);
        }

        // проигрышное нажатие
        protected virtual void OnClickWrongPlace()
        {
        }

        // нажали
        protected virtual void OnPressCallback(GameObject target)
        {
        }

        // нажали и отклонились
        protected virtual void OnClickCallback(GameObject target)
        {
        }

        // перенос помощи в охват GUI камеры
        protected void MoveHelpToGUICamera(string id)
        {
            // запрос текущего положения подсказки
            Vector3 scene_point = GetHelpIdentPosition(id);
            // перенос подсказки
            SetHelpPosition(id, SceneToGUIPosition(scene_point));
        }

        // показ последовательности подсказок
        // onClose - вызывается при закрытии подсказки (общий метод)
        // onCheckClose - вызывается при проверке условия закрытия подсказки (индивидуальный метод)
        // onFinished - вызывается при обработке всей последовательности (вызов из индивидуального метода помощи)
        protected void ShowHelps(string[] ids, bool forced, System.Action onShow, System.Action onClose
            , System.Func<bool>[] onCheckClose = null, System.Action onFinished = null)
        {
            if (ids == null || ids.Length == 0)
                throw new System.ArgumentException("A list of help identifiers is not specified!", "ids");

            // When given, onCheckClose is indexed in parallel with ids, one close check per help.
            if (onCheckClose != null && onCheckClose.Length != ids.Length)
                throw new System.ArgumentException("A list of delegates must have the same size as ids array!", "onCheckClose");

            int n = ids.Length;
            for (int i = 0; i < n; i++)
            {
                // Without forced, helps already marked shown are skipped. If all of them are
                // skipped, the finish callback is still set and Show is still called on an empty
                // sequence.
                if (!forced && HelpControllerNGUI.IsShown(ids[i]))
                                continue;

                HelpControllerNGUI.AddSequence(ids[i], onShow, onClose, onCheckClose == null ? null : onCheckClose[i]);
            }
            HelpControllerNGUI.SetOnSequenceFinished(onFinished);
            HelpControllerNGUI.Show();
        }

        // то же, но первая подсказка появляется с задержкой
        protected void ShowHelps(string[] ids, bool forced, float delayBeforeShowFirst, System.Action onShow, System.Action onClose
            , System.Func<bool>[] onCheckClose = null, System.Action onFinished = null)
        {
            if (ids == null || ids.Length == 0)
                throw new System.ArgumentException("A list of help identifiers is not specified!", "ids");

            if (onCheckClose != null && onCheckClose.Length != ids.Length)
                throw new System.ArgumentException("A list of delegates must have the same size as ids array!", "onCheckClose");

            // A negative delay is clamped to zero.
            if (delayBeforeShowFirst < 0)
                delayBeforeShowFirst = 0;

            bool first = false;
            int n = ids.Length;
            for (int i = 0; i < n; i++)
            {
                if (!forced &&  HelpControllerNGUI.IsShown(ids[i]))
                    continue;

                // Only the first help actually queued gets the delay. Skipped ids do not consume
                // it.
                if (!first)
                {
                    HelpControllerNGUI.AddSequence(ids[i], delayBeforeShowFirst, onShow, onClose, onCheckClose == null ? null : onCheckClose[i]);
                    first = true;
                }
                else
                    HelpControllerNGUI.AddSequence(ids[i], onShow, onClose, onCheckClose == null ? null : onCheckClose[i]);
            }
            HelpControllerNGUI.SetOnSequenceFinished(onFinished);
            HelpControllerNGUI.Show();
        }

        // является ли текущая подсказка выбранной
        protected bool CurrentHelpIs(string id)
        {
            if (HelpControllerNGUI.currentElement == null)
                return false;

            return HelpControllerNGUI.currentElement.name.Equals(id);
        }

        // закрыть текущую подсказку, если она активна
        protected void CloseCurrentHelp()
        {
            if (HelpControllerNGUI.currentElement == null)
                return;

            HelpControllerNGUI.currentElement.Close();
        }

        // проверить, что последовательность помощей завершена
        protected bool HelpSequenceIsEmpty()
        {
            return HelpControllerNGUI.sequenceSize == 0;
        }

        protected Vector3 GetHelpPosition(string id)
        {
            return HelpControllerNGUI.GetPositionOf(id);
        }

        protected Vector3 GetHelpIdentPosition(string id)
        {
            return HelpControllerNGUI.GetIdentPositionOf(id);
        }

        protected void SetHelpPosition(string id, Vector3 position)
        {
            HelpControllerNGUI.SetPositionOf(id, position);
        }

        public static void SetHelpParameters(string id, params System.Object[] args)
        {
            HelpControllerNGUI.SetTextParameters(id, args);
        }

		public static bool HelpIsShown(string id)
		{
            // An unregistered id is reported as already shown, so callers treat it as nothing to
            // display.
            if (!HelpRegistered(id)) return true;      // чтобы не делать лишние проверки
            return HelpControllerNGUI.IsShown(id);
		}

        public static bool HelpRegistered(string id)
        {
            return HelpControllerNGUI.Contains(id);
        }

        public static void MarkHelpShown(string id)
        {
            HelpControllerNGUI.MarkShown(id);
        }

        public static void UnmarkHelpShown(string id)
        {
            HelpControllerNGUI.UnmarkShown(id);
        }

        // преобразует координаты
        protected Vector3 SceneToGUIPosition(Vector3 scenePoint)
        {
            Camera cam = Camera.main;
            Vector3 pos = scenePoint - cam.transform.position;
            // The offset from the main camera is scaled by the ratio of orthographic sizes.
            // Example: GUI size 1 and scene size 5 scale an offset of 10 to 2. This assumes both
            // cameras are orthographic and the scene size is not zero.
            float ratio = GameManager.GUICamera.orthographicSize / cam.orthographicSize;
            return GameManager.GUICamera.transform.position + pos * ratio;
        }

        protected Vector3 GUIToScenePosition(Vector3 guiPoint)
        {
            Camera cam = Camera.main;
            Vector3 pos = guiPoint - GameManager.GUICamera.transform.position;
            // This is the inverse of SceneToGUIPosition, with the size ratio reversed.
            float ratio = cam.orthographicSize / GameManager.GUICamera.orthographicSize;
            return cam.transform.position + pos * ratio;
        }

        // эмбиент
        public void PlayAmbience()
        {
            // The returned source is kept so StopAmbience can fade it out over sfxFadeOutTime.
            _ambienceSrc = AudioSourceExtended.Play(transform.position, ambience, 1f, true, false, true, true);
        }

        // Остановка эмбиента
        public void StopAmbience()
        {
            if (_ambienceSrc != null)
            {
                _ambienceSrc.Stop(sfxFadeOutTime);
            }
        }

        // воспроизведение музыки
		protected virtual void PlayMusic()
        {
            // играется только первый из всех клипов
            if (musicClips != null && musicClips.Length > 0)
            {
                // Only musicClips[0] is used. With an empty array no music starts, but the earlier
                // MusicManager.Stop() in SceneBegin still silences the previous scene's track.
                MusicManager.Instance.PlayDelayed(new AudioClip[] { musicClips[0] }, true, 0f, musicDelay);
            }
		}
		
        // остановка музыки
		protected virtual void StopMusic()
		{
            // глушится вся музыка
            MusicManager.Instance.Stop(musicFadeOutTime);
		}	

        // существуют 3 основных метода сцены - SceneBegin, SceneEnd и SceneWorkFlow
        // Первые два вызываются во время рабочего процесса
        // Третий - находится в рабочем процессе

        // метод для выполнения кадр-в-кадр, когда сцена еще не подгрузилась
        // он вызывает GameManager-овские фейдеры и вызывает методы Init (этот классовый) и FadeSceneIn (GameManager-овский)
        public System.Collections.IEnumerator SceneBegin()
        {
            GameManager.EnableBlackCamera(true);
            yield return StartCoroutine(GameManager.SceneBegin());
            // Init runs only after GameManager.SceneBegin has finished, and FindObjectOfType picks
            // the scene's SceneManager. Static accessors are unusable until then.
            Init();
            GameManager.EnableBlackCamera(false);

            // музыка
            MusicManager.Instance.Stop();
            PlayMusic();

            // эмбиент
            PlayAmbience();

            UI_Cursor.enable = true;

            // подготовка к логике сцены
            GUIManager.OnScenePreprocess();
            ScenePreprocessHandler();

            // вызов события окончания предобработки
            if (onPreprocessFinished != null)
            { 
                onPreprocessFinished();
                // Each one-shot callback is cleared after it fires, so a later SceneBegin or
                // SceneEnd does not call it again.
                onPreprocessFinished = null;
            }
            // установка начального состояния сцены
            SetState(GameState.SceneStarted, null, null);
            _isReady = true;

            // проявление сцены
            yield return StartCoroutine(GameManager.FadeSceneIn(null));

            // вызов события для немедленного действия после сцены загрузки
            if (onSceneBeginFinished != null)
            {
                onSceneBeginFinished();
                onSceneBeginFinished = null;
            }
        }

        // метод для выполнения кадр-в-кадр, когда сцена еще не выгрузилась
        // он вызывает SceneEnd - этот классовый и GameManager-овский
        public System.Collections.IEnumerator SceneEnd()
        {
            // _isReady drops before the fade-out so IsReady() reports false for the whole
            // teardown.
            instance._isReady = false;
            _isEnding = true;

            // исчезновение сцены
            yield return StartCoroutine(GameManager.FadeSceneOut(null));

            UI_Cursor.enable = false;

            // отключеие сцены
            GUIManager.OnScenePostprocess();
            ScenePostprocessHandler();
            StopAmbience();
            StopMusic();

            // вызов события окончания пост-обработки
            if (onPostprocessFinished != null)
            {
                onPostprocessFinished();
                onPostprocessFinished = null;
            }
            // One frame passes between the postprocess callbacks and Cleanup, so work started in
            // those callbacks gets a frame before Messenger and input are cleared.
            yield return null;
            // деинициализация класса
            SceneManager.Cleanup();
            AudioDataBase.ClearClips();

            yield return StartCoroutine(GameManager.SceneEnd());
            yield return null;

            // вызов события для немедленного действия после сцены выгрузки
            if (onSceneEndFinished != null)
            {
                onSceneEndFinished();
                onSceneEndFinished = null;
            }
        }

        public static SceneType GetSceneType()
        {
            return instance.GetSceneTypeHandler();
        }

        /// <summary>
        /// Разрушить уровень в текущем объекте .
        /// </summary>
        public virtual void DestroyLevelImmediately()
        {
        }

        // метод для внешнего завершения сцены
        // действия задаются в порядке их вызова
        public static void CallSceneEnd(OnPostprocessFinished onPostprocessed, OnSceneEndFinished onEndFinished)
        {
            // для активной сцены
            if (instance._workflow != null)
            {
                // Stopping the workflow keeps WorkFlow from also calling SceneEnd and ToNextScene.
                // The statistics block after SceneWorkFlow is skipped as well.
                instance.StopCoroutine(instance._workflow);
                instance._workflow = null;
            }

            // установка обработчиков и не забываем про их определения как delegate
            if (onPostprocessed != null)
            {
                // Handlers are added with +=, so they run together with any already attached.
                // SceneEnd calls each list once and then clears it.
                instance.onPostprocessFinished += onPostprocessed;
            }

            if (onEndFinished != null)
            {
                instance.onSceneEndFinished += onEndFinished;
            }

            // A scene already ending (a second request, or the workflow's own SceneEnd) is not
            // ended again; its running SceneEnd calls the handlers above when it reaches them.
            if (!instance._isEnding)
                instance.StartCoroutine(instance.SceneEnd());
        }

        public System.Collections.IEnumerator FakeCloseOpen()
        {
            yield return StartCoroutine(GameManager.FadeSceneOut(null));
            yield return null;
            // Unlike SceneBegin, this fade-in is not awaited, so the coroutine ends right after
            // starting it.
            GameManager.FadeSceneIn();
        }

        public void CallFakeCloseOpen()
        {
            StartCoroutine(FakeCloseOpen());
        }

        // проверка правильности перехода из одного состояния в другое
        protected virtual bool ValidateState(GameState state)
        {
            return true;
        }

        private System.Collections.IEnumerator WorkFlow()
        {
            Messenger.Broadcast(GameEvent.OnSceneStarted.ToString());

            // обеспечение подсказок 
            int initHelpCount = 0;
            // The help counter is sampled before SceneBegin so that helps used while the scene
            // loads are also counted for this scene.
            if (GameManager.currentSceneType == GameManager.CurrentSceneType.Playing)
            {
                initHelpCount = ProfileManager.playerStats.helpUsedCount;
            }

            // основной процесс
            yield return StartCoroutine(SceneBegin());  // включение сцены

            // ожидание одного кадра для того, чтобы объекты сцены могли добавить свою логику
            yield return null;

            // обеспечение статистики
            float startTime = Time.realtimeSinceStartup;
            // Statistics are written only for story and playing scenes of a correctly started
            // game. For other scene types sceneStats stays null and is never touched.
            bool writeSceneStats = GameManager.StartedCorrectly &&
                (GameManager.currentSceneType == GameManager.CurrentSceneType.StoryBefore ||
                GameManager.currentSceneType == GameManager.CurrentSceneType.Playing ||
                GameManager.currentSceneType == GameManager.CurrentSceneType.StoryAfter);
            SceneStats sceneStats = null;
            if (writeSceneStats)
            {
                sceneStats = ProfileManager.playerStats.GetSceneStats(GameManager.SceneID, Application.loadedLevelName);
                sceneStats.nStart++;
            }

            // Per-scene statistics are only updated when SceneWorkFlow runs to its end. If
            // CallSceneEnd stops this workflow first, nStart has been counted but nFinish, best
            // score and times are not.
            yield return StartCoroutine(SceneWorkFlow());

            // только если возвращаемся удачно
            if (writeSceneStats)
            {
                sceneStats.nFinish++;
                int score = GetScore();
                if (score > sceneStats.bestScore)
                {
                    sceneStats.bestScore = score;
                }

                // realtimeSinceStartup ignores Time.timeScale, so time spent paused (timeScale 0
                // set by OnGamePause) is included in the measured scene time.
                float consumedTime = Time.realtimeSinceStartup - startTime;
                if (consumedTime > sceneStats.maxTime)
                {
                    sceneStats.maxTime = consumedTime;
                }
                // A minTime of zero or less counts as "not yet recorded". Without this check the
                // first run could never replace the initial value. Example: minTime 0 and
                // consumedTime 42.5 gives minTime 42.5.
                if (sceneStats.minTime <= 0 || consumedTime < sceneStats.minTime)
                {
                    sceneStats.minTime = consumedTime;
                }
            }

            yield return null;
            yield return StartCoroutine(SceneEnd());    // отключение сцены

            // обеспечение подсказок 
            if (GameManager.currentSceneType == GameManager.CurrentSceneType.Playing)
            {
                // HELPSCENE is the number of helps used during this scene only. Example: 7 at
                // entry and 10 after SceneEnd gives 3. HELP and SKIPMINIGAME send running totals.
                Messenger.Broadcast<string, int>(GameEvent.OnAccumItem.ToString(), "HELPSCENE", ProfileManager.playerStats.helpUsedCount - initHelpCount);
                Messenger.Broadcast<string, int>(GameEvent.OnAccumItem.ToString(), "HELP", ProfileManager.playerStats.helpUsedCount);
                Messenger.Broadcast<string, int>(GameEvent.OnAccumItem.ToString(), "SKIPMINIGAME", ProfileManager.playerStats.skipUsedCount);
                Messenger.Broadcast(GameEvent.OnSceneFinished.ToString());
            }

            yield return null;
            GameManager.ToNextScene();
        }

        // условия начала запуска сцены
        private void Start()
        {
            // The reference is kept so CallSceneEnd can stop this workflow.
            _workflow = StartCoroutine(WorkFlow());
        }

        // условия окончания сцены
        private void OnDestroy()
        {
            _workflow = null;
        }

        // счет игры
        public virtual int GetScore()
        {
            return 0;
        }

        // обработчики нажатий на технические кнопки (присутствует везде)
        public virtual void OnEsc()
        {
            if (UI_HUD.current == null) return;
            UI_HUD.current.OnEsc();
        }

        // видимость кнопки пропуска сцены
        protected virtual bool ShowSkipButton_Technical()
        {
            return false;
        }

        protected virtual void OnSkip_Technical()
        {
        }

        protected virtual void Update()
        { 

        }
	}
}
