/*
 * Runs a periscope torpedo mini-game. Ships drawn from a shuffled bag of four types spawn on a
 * timer, cross the sea and are removed at the far edge, while the player pans between seven firing
 * positions and fires up to seven torpedoes. While State is Game, Update drives spawning, ship
 * movement, input and first-time help popups. Each launch runs a line coroutine given OnHit, which
 * scores the frontmost ship at the impact and starts its death. The last torpedo's OnHit starts
 * EndGame, which judges the round against 1000 points. InitObjs builds the lists and icons that
 * SetData and Update use, so Replay calls it first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;

namespace Game
{
    public class SceneManager_SeaFight : SceneManager_MiniGames
    {
        /// <summary>
        /// Fade duration used by the dialog, hit icon, game-over and explosion tweens.
        /// </summary>
        public const float timeFade = 0.2f;
        /// <summary>
        /// Seconds between ship spawns. Update also reuses it as a 10-unit margin from each edge
        /// marker when deciding whether a ship is far enough in for its help popup.
        /// </summary>
        private const float timeSpawn = 10f;
        /// <summary>
        /// Torpedoes per round. It is also the number of torpedo and hit icons InitObjs creates,
        /// and the base for indexing the next torpedo icon to fade.
        /// </summary>
        private const int maxCountTorped = 7;

        /// <summary>
        /// Live ships. Entries leave either by reaching the far edge in Update or through OnDeath
        /// after a hit.
        /// </summary>
        private List<SeaFightShip> ships;
        private List<GameObject> torpedes;
        private List<GameObject> hits;
        /// <summary>
        /// Bag of ship types drawn without replacement: 1,1,1,2,2,2,3,4. It is refilled when empty,
        /// so every eight spawns contain exactly those types.
        /// </summary>
        private List<int> shipTypes;

        public GameObject[] explosionObjs;

        public SeaFightLine[] lines;

        public GameObject blackOut;
        public GameObject light;
        public GameObject launchObj;

        public GameObject leftObj;
        public GameObject rightObj;
        public GameObject seaObj;

        public GameObject strip;

        /// <summary>
        /// Spawn timer. It starts at 9 in InitObjs, so the first ship appears one second into play.
        /// </summary>
        private float time = 0f;
        /// <summary>
        /// Total play time; swipe steering is ignored until it passes one second.
        /// </summary>
        private float timeGame = 0f;
        /// <summary>
        /// Seconds until the next torpedo may fire; each launch sets it to 3.
        /// </summary>
        private float coolDown = 0f;

        /// <summary>
        /// Mouse x used as the baseline for swipe steering; refreshed in SetData and at the end of
        /// each pan.
        /// </summary>
        private float oldXPos;
        /// <summary>
        /// True while MovePeriscope runs; the position setter drops requests then.
        /// </summary>
        private bool rotation = false;
        /// <summary>
        /// Each help popup is shown once. InitObjs does not clear these flags, so they stay set
        /// across replays.
        /// </summary>
        private bool helpEnemy = false;
        private bool helpFrend = false;
        private bool helpExit = false;
        /// <summary>
        /// Makes the first spawn of a round skip the bag's first two entries.
        /// </summary>
        private bool firstShip = true;

        /// <summary>
        /// Firing position, 0 to 6, starting at the middle index 3. It selects the entry of lines
        /// used for each launch.
        /// </summary>
        private int currentPos = 3;
        /// <summary>
        /// Torpedoes left, counting down from 7 to 0.
        /// </summary>
        private int countTorpeds;
        /// <summary>
        /// Hits so far; indexes the next hit icon to light.
        /// </summary>
        private int countHit;

        /// <summary>
        /// Writing this requests a one-step pan instead of setting the position. Callers write
        /// currentPos_prop++ or --, so the target is one step away, and only the direction is
        /// passed on (left when the target is lower). currentPos itself changes midway through
        /// MovePeriscope. Requests made during a pan or outside 0-6 are dropped.
        /// </summary>
        private int currentPos_prop
        {
            get
            {
                return currentPos;
            }

            set
            {
                if (rotation)
                    return;
                if (value < 0 || value > 6)
                    return;

                bool left = ((currentPos - value) > 0);

                StartCoroutine("MovePeriscope", left);
            }
        }

        /// <summary>
        /// Assigning a state applies its side effects before storing it. Game restores time and
        /// hides the exit dialog, and Pause freezes time and shows the dialog. EndGame freezes time
        /// and stops pans, and Help only freezes time. Other states, such as Start, are stored with
        /// no effect.
        /// </summary>
        public override MiniGameState State
        {
            get
            {
                return state;
            }
            set
            {
                switch(value)
                {
                    case MiniGameState.Game:
                        Time.timeScale = 1.0f;
                        DeActivateButtonExit();
                        UI_Cursor.UnlockCursor(true);
                        UI_Cursor.enable = false;
                        break;

                    case MiniGameState.Pause:
                        Time.timeScale = 0.0f;
                        ActivateButtonExit();
                        UI_Cursor.UnlockCursor(false);
                        UI_Cursor.enable = true;
                        break;

                    case MiniGameState.EndGame:
                        Time.timeScale = 0.0f;
                        UI_Cursor.UnlockCursor(false);
                        UI_Cursor.enable = true;
                        // The string overload only stops coroutines started by name, as the pan is;
                        // a pan cut short must not leave the periscope locked.
                        StopCoroutine("MovePeriscope");
                        rotation = false;
                        StopCoroutine("LaunchActivate");
                        break;

                    case MiniGameState.Help:
                        Time.timeScale = 0.0f;
                        break;
                }
                state = value;
            }
        }

        /// <summary>
        /// Setting the score also raises the best score when it is exceeded and refreshes the
        /// on-screen text.
        /// </summary>
        public int Score
        {
            get
            {
                return score;
            }
            set
            {
                score = value;

                if (scoreBest < Score)
                    ScoreBest = Score;

                scoreText.text = (score).ToString();
            }
        }

        public int ScoreBest
        {
            get
            {
                return scoreBest;
            }
            set
            {
                scoreBest = value;

                scoreBestText.text = (scoreBest).ToString();
            }
        }

        [AudioKeySelector]
        public string onGameOverSfxKey = string.Empty;
        [AudioKeySelector]
        public string onLaunchTorpedoSfxKey = string.Empty;
        [AudioKeySelector]
        public string onHitShipSfxKey = string.Empty;

        /// <summary>
        /// Resets per-round state and rebuilds the torpedo and hit icons. Each set goes under a new
        /// parent named Torpeds or Hits, which Replay finds by name to destroy.
        /// </summary>
        public override void InitObjs()
        {
            base.InitObjs();

            foreach (var obj in explosionObjs)
                obj.SetAlpha(0.0f);

            // Start has no case in the State setter, so this only records the state until SetData
            // switches to Game.
            State = MiniGameState.Start;
            Application.targetFrameRate = 30;

            ships = new List<SeaFightShip>();
            torpedes = new List<GameObject>();
            hits = new List<GameObject>();

            // With a 10 s spawn interval, starting at 9 gives the first ship after 1 s of play.
            time = 9f;
            currentPos = 3;
            coolDown = 0f;

            countTorpeds = maxCountTorped;
            countHit = 0;
            firstShip = true;

            Transform mTorpeds = (new GameObject("Torpeds")).transform;
            Transform mHits = (new GameObject("Hits")).transform;

            // Icon i is placed (i - 3) * 4 units along x from the prefab position: i = 0 gives
            // -12, i = 3 gives 0, and i = 6 gives +12.
            for (int i = 0; i < countTorpeds; i++)
            {
                torpedes.Add(Instantiate(Resources.Load<GameObject>("Torpeda")));

                torpedes[i].transform.position += Vector3.right * ((float)i - 3f) * 4f;
                torpedes[i].transform.parent = mTorpeds;

                hits.Add(Instantiate(Resources.Load<GameObject>("Hit")));

                hits[i].transform.position += Vector3.right * ((float)i - 3f) * 4f;
                hits[i].transform.parent = mHits;

                // Child 0 is the hit marker, hidden until OnHit fades it in; child 1 starts
                // visible.
                hits[i].transform.GetChild(0).gameObject.SetAlpha(0.0f);
                hits[i].transform.GetChild(1).gameObject.SetAlpha(1.0f);
            }
        }

        /// <summary>
        /// Starts a round. It takes the current mouse x as the steering baseline, clears the score,
        /// fills the ship bag and enters Game, and on the first play only it shows the controls
        /// help.
        /// </summary>
        public override void SetData()
        {
            UI_Cursor.LockCursor();
            UI_Cursor.UnlockCursor();
            oldXPos = Input.mousePosition.x;
            exitActive = false;

            Score = 0;

            shipTypes = new List<int>();
            // i runs from 1 to 4. Types 1 and 2 get three entries each and types 3 and 4 one each,
            // giving eight.
            for (int i = 1; i < 5; i++)
                for (int j = 0; j < (i < 3 ? 3 : 1); j++)
                    shipTypes.Add(i);

            UI_Cursor.enable = false;
            exitName = "Exit";
            State = MiniGameState.Game;

            // Replay raises replayCount before calling SetData, so this help appears only in the
            // first round.
            if (replayCount == 0)
            {
                MoveHelpToGUICamera("FirstController");
                ShowHelps(new string[] { "FirstController" }, false, 1f,
                    onHelpShow,
                    onHelpClose);
            }
        }

        /// <summary>
        /// Tears down the round's icons, ships, dialogs and sea offset, then rebuilds through
        /// InitObjs followed by SetData.
        /// </summary>
        public override void Replay()
        {
            Destroy(GameObject.Find("Torpeds"));
            Destroy(GameObject.Find("Hits"));

            foreach (var item in ships)
                Destroy(item.obj);
            ships.Clear();

            if (exitActive)
                DeActivateButtonExit();

            AlphaDeActive(gameOverObj, timeFade);
            Score = 0;
            // Pans only shift seaObj, so resetting it to the origin together with currentPos
            // returns the view to position 3.
            seaObj.transform.position = Vector3.zero;
            currentPos = 3;

            replayCount++;
            InitObjs();
            SetData();
        }

        /// <summary>
        /// Game state carries all play logic. The other states only route input to pause, end-game
        /// or help handling.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            switch (State)
            {
                case MiniGameState.Game:
                    time += Time.deltaTime;
                    timeGame += Time.deltaTime;
                    coolDown -= Time.deltaTime;

                    // Subtracting timeSpawn, rather than zeroing, carries the surplus over, so
                    // uneven frame times do not delay later spawns.
                    if (time >= timeSpawn)
                    {
                        int index = UnityEngine.Random.Range(0, shipTypes.Count);
                        // With a full bag, Range(2, 8) picks an index from 2 to 7, which hold
                        // types 1,2,2,2,3,4. Two of the three type-1 entries are therefore
                        // excluded from the first draw.
                        if (firstShip)
                        {
                            index = UnityEngine.Random.Range(2, shipTypes.Count);
                            firstShip = false;
                        }

                        ships.Add(new SeaFightShip(shipTypes[index]));
                        shipTypes.RemoveAt(index);
                        if (shipTypes.Count == 0)
                            for (int i = 1; i < 5; i++)
                                for (int j = 0; j < (i < 3 ? 3 : 1); j++)
                                    shipTypes.Add(i);
                        time -= timeSpawn;
                    }
                    // A ship is removed once it reaches the edge it heads for: the right marker
                    // for dir 1, the left marker for dir 2. The i-- stops the loop from skipping
                    // the ship shifted into the freed slot.
                    for (int i = 0; i < ships.Count; i++)
                    {
                        var ship = ships[i];

                        if (ship.dir == 1 && ship.obj.transform.position.x >= rightObj.transform.position.x ||
                            ship.dir == 2 && ship.obj.transform.position.x <= leftObj.transform.position.x)
                        {
                            Destroy(ship.obj);
                            ships.RemoveAt(i);
                            i--;
                            continue;
                        }

                        ship.Update();

                        // Types 1 and 2 count as enemies and types 3 and 4 as friendly, matching
                        // the score signs in OnHit.
                        if (ship.obj.transform.position.x < rightObj.transform.position.x - timeSpawn && ship.obj.transform.position.x > leftObj.transform.position.x + timeSpawn)
                        {
                            bool enemy = ship.type <= 2;
                            if (enemy && !helpEnemy)
                            {
                                // 1000 is the same score EndGame requires for completion.
                                SceneManager.SetHelpParameters("Score", 1000);
                                SetHelpPosition("EnemyShip", SceneToGUIPosition(new Vector3(ship.obj.transform.position.x, -23.3f)));
                                MoveHelpToGUICamera("Fire");
                                MoveHelpToGUICamera("Score");

                                ShowHelps(new string[]
                                    {
                                        "EnemyShip",
                                        "Fire",
                                        "Score"
                                    }, false, 0f,
                                    onHelpShow,
                                    onHelpClose);

                                helpEnemy = true;
                            }

                            if (!enemy && !helpFrend)
                            {
                                SetHelpPosition("DontDestroy", SceneToGUIPosition(new Vector3(ship.obj.transform.position.x, -23.3f)));

                                ShowHelps(new string[]
                                    {
                                        "DontDestroy"
                                    }, false, 0f,
                                    onHelpShow,
                                    onHelpClose);

                                helpFrend = true;
                            }
                        }
                    }

                    RaycastHit rayHit;
                    // Only a ray on the collider named Background enables firing and swipe
                    // steering. A ray on Exit pauses on mouse release, and a miss shows the
                    // cursor.
                    if (Physics.Raycast(ray, out rayHit))
                    {
                        if (rayHit.collider.name == "Background")
                        {
                            UI_Cursor.enable = false;

                            // Firing needs a torpedo left and an expired 3 s cooldown; a click,
                            // Return or Space fires once.
                            if (countTorpeds > 0 && coolDown <= 0f)
                                if (Input.GetMouseButtonDown(0) ||
                                    Input.GetKeyDown(KeyCode.Return) ||
                                    Input.GetKeyDown(KeyCode.Space))
                                {
                                    coolDown = 3f;
                                    // Icons are used left to right: the first launch (7 left)
                                    // fades index 0, and the last launch (1 left) fades index 6.
                                    var obj = torpedes[maxCountTorped - countTorpeds].transform.GetChild(0).gameObject;
                                    AlphaDeActive(obj, timeFade);
                                    countTorpeds--;
                                    // The line at the current position runs the launch with OnHit
                                    // as its callback. OnHit uses its second argument to pick the
                                    // explosion object.
                                    StartCoroutine(lines[currentPos_prop].Launch(OnHit, currentPos_prop));
                                    StartCoroutine(LaunchActivate());
                                }

                            // A swipe counts once the mouse is more than Screen.dpi pixels (one
                            // inch) from the baseline. At 96 dpi, for example, a 100 px move right
                            // requests a step right. The baseline stays fixed until the pan ends,
                            // and the setter drops repeat requests meanwhile.
                            if (timeGame > 1f)
                                if (Mathf.Abs(Input.mousePosition.x - oldXPos) > Screen.dpi)
                                    if (Input.mousePosition.x > oldXPos)
                                        currentPos_prop++;
                                    else
                                        currentPos_prop--;
                        }
                        else if (rayHit.collider.name == "Exit")
                            if (Input.GetMouseButtonUp(0))
                                State = MiniGameState.Pause;
                    }
                    else
                        UI_Cursor.enable = true;

                    // Arrow keys and Escape work wherever the cursor points.
                    if (Input.GetKeyDown(KeyCode.LeftArrow))
                        currentPos_prop--;
                    if (Input.GetKeyDown(KeyCode.RightArrow))
                        currentPos_prop++;
                    if (Input.GetKeyDown(KeyCode.Escape))
                        State = MiniGameState.Pause;

                    break;

                case MiniGameState.Pause:
                    PauseUpdate();
                    break;

                case MiniGameState.EndGame:
                    EndGameUpdate();
                    break;

                case MiniGameState.Help:
                    if (Input.GetMouseButtonUp(0))
                        CloseCurrentHelp();
                    break;
            }
        }

        /// <summary>
        /// Handles a torpedo impact. The end check comes first, so the last torpedo ends the round
        /// whether it hits or misses. Of the colliders within 0.3 units, the one whose sprite has
        /// the highest sorting order wins, so the frontmost overlapping ship takes the hit. A
        /// collider that is not a live ship counts as a miss and is broadcast as one. A hit scores
        /// by type, lights the next hit icon, and starts the explosion and the ship's death.
        /// </summary>
        private void OnHit(Vector3 hit, int numb)
        {
            if (countTorpeds <= 0)
                StartCoroutine(EndGame());

            var colliders = Physics.OverlapSphere(hit, 0.3f);

            if (colliders.Length == 0)
                return;

            // int.MinValue lets the first collider win the first comparison; on equal orders the
            // earlier collider is kept.
            int maxOrder = int.MinValue;
            int maxOrderID = 0;

            // Every collider found here is read for a tk2dTiledSprite sorting order.
            for (int i = 0; i < colliders.Length; i++)
                if (colliders[i].GetComponent<tk2dTiledSprite>().SortingOrder > maxOrder)
                {
                    maxOrder = colliders[i].GetComponent<tk2dTiledSprite>().SortingOrder;
                    maxOrderID = i;
                }

            var _ship = GetShip(colliders[maxOrderID].gameObject);
            if (_ship == null)
            {
                Messenger.Broadcast<string, int>(GameEvent.OnAccumItem.ToString(), "TORPEDOESMISS", 1);
                return;
            }

            var sprite = hits[countHit].transform.GetChild(0).gameObject;

            if (_ship.type == 1)
                Score += 300;
            if (_ship.type == 2)
                Score += 200;
            if (_ship.type == 3)
                Score -= 300;
            if (_ship.type == 4)
                Score -= 400;

            // The score stays in 0-3000. For example, 100 after hitting a type-4 ship becomes
            // -300, which is then clamped to 0.
            Score = Mathf.Clamp(Score, 0, 3000);

            AlphaActive(sprite, timeFade);
            countHit++;

            StartCoroutine(ExplosionActivate(numb));
            // OnDeath, handed to the ship's death routine, destroys the object and removes it from
            // ships.
            StartCoroutine(_ship.Death(OnDeath));
        }

        private void OnDeath(SeaFightShip ship)
        {
            Destroy(ship.obj);
            ships.Remove(ship);
        }

        private void onHelpShow()
        {
            State = MiniGameState.Help;
        }

        /// <summary>
        /// Returns to play after any help closes. In the first round, once both ship helps have
        /// been seen, it chains the exit help a single time.
        /// </summary>
        private void onHelpClose()
        {
            State = MiniGameState.Game;

            if (replayCount == 0 && !helpExit && helpEnemy && helpFrend)
            {
                MoveHelpToGUICamera("Exit");
                ShowHelps(new string[]
                        {
                            "Exit"
                        }, false, 2f,
                    onHelpShow,
                    onHelpClose);

                helpExit = true;
            }
        }

        /// <summary>
        /// Plays the hit sound and darkens the scene while this position's explosion shows for 1.5
        /// s, then restores the lights. WaitForSeconds uses scaled time, so a pause stretches the
        /// wait.
        /// </summary>
        IEnumerator ExplosionActivate(int numb)
        {
            AudioSourceExtended.Play(transform.position, onHitShipSfxKey);

            blackOut.SetActive(true);
            light.SetActive(false);

            AlphaActive(explosionObjs[numb], timeFade);
            yield return new WaitForSeconds(1.5f);

            explosionObjs[numb].TweenAlpha(0f, timeFade);
            blackOut.SetActive(false);
            light.SetActive(true);
        }

        /// <summary>
        /// Fades the launch overlay in for 0.7 s alongside the launch sound.
        /// </summary>
        IEnumerator LaunchActivate()
        {
            AudioSourceExtended.Play(transform.position, onLaunchTorpedoSfxKey);
            launchObj.TweenAlpha(1f, 0.15f);
            yield return new WaitForSeconds(0.7f);
            launchObj.TweenAlpha(0f, 0.15f);
        }

        /// <summary>
        /// Pans seaObj 4 units at 4 units per second, taking about one second, and moves it
        /// opposite the requested direction (a left step moves the sea right). Each step is capped
        /// at the distance remaining, so move reaches exactly 0 and the loop ends. currentPos
        /// changes once, when under 2 units remain, which is halfway. The cursor stays locked until
        /// the end, when the mouse baseline is reset so the finished swipe is not counted again.
        /// </summary>
        IEnumerator MovePeriscope(bool left)
        {
            rotation = true;
            UI_Cursor.LockCursor();

            float move = left ? -4 : 4;
            var speed = 4f;

            bool changePos = false;

            while (move != 0f)
            {
                var delta = Time.deltaTime * (left ? -1 : 1) * speed;
                if (Mathf.Abs(move) < Mathf.Abs(delta))
                    delta = move;

                if (changePos == false && Mathf.Abs(move) < 2f)
                {
                    currentPos += (left ? -1 : 1);
                    changePos = true;
                }

                seaObj.transform.position += Vector3.left * delta;
                move -= delta;

                yield return new WaitForSeconds(Time.deltaTime);
            }

            rotation = false;
            UI_Cursor.UnlockCursor();
            oldXPos = Input.mousePosition.x;
        }

        /// <summary>
        /// The 2 s wait outlasts the 1.5 s explosion. At 1000 points or more the round completes;
        /// below that the game-over sound and panel play. Entering EndGame then freezes time.
        /// </summary>
        IEnumerator EndGame()
        {
            yield return new WaitForSeconds(2.0f);

            if (Score >= 1000)
                onComplete();
            else
            {
                AudioSourceExtended.Play(transform.position, onGameOverSfxKey);
                AlphaActive(gameOverObj, timeFade);
                onEnd();
            }
            State = MiniGameState.EndGame;
        }

        /// <summary>
        /// Linear search by object reference; null means the object is not a live ship.
        /// </summary>
        private SeaFightShip GetShip(GameObject obj)
        {
            foreach (var item in ships)
                if (item.obj == obj)
                    return item;

            return null;
        }

        private void ActivateButtonExit()
        {
            AlphaActive(exitObj, timeFade);
            AlphaActive(buttonExit, 0.1f);
            AlphaActive(buttonYes, timeFade);
            AlphaActive(buttonNo, timeFade);
            AlphaActive(strip, timeFade);
        }

        /// <summary>
        /// Skips all fades when the exit panel is already transparent.
        /// </summary>
        private void DeActivateButtonExit()
        {
            if (exitObj.GetComponent<tk2dTiledSprite>().color.a == 0f)
                return;

            AlphaDeActive(exitObj, timeFade);
            AlphaDeActive(buttonExit, 0.1f);
            AlphaDeActive(buttonYes, timeFade);
            AlphaDeActive(buttonNo, timeFade);
            AlphaDeActive(strip, timeFade);
        }

        private void AlphaActive(GameObject obj, float timeFade = 0.2f)
        {
            obj.TweenAlpha(1f, timeFade);
        }

        private void AlphaDeActive(GameObject obj, float timeFade = 0.2f)
        {
            obj.TweenAlpha(0f, timeFade);
        }

        /// <summary>
        /// The strip marks the highlighted answer. It moves 6 units left when Yes becomes selected
        /// and back when No does, and the selectYes checks stop repeated input from moving it
        /// further.
        /// </summary>
        protected override void NoYesSelect(bool yes)
        {
            if (!selectYes && yes)
            {
                selectYes = true;

                strip.transform.localPosition += Vector3.left * 6f;
            }

            if (selectYes && !yes)
            {
                selectYes = false;

                strip.transform.localPosition += Vector3.right * 6f;
            }
        }

        /// <summary>
        /// No resumes play, and entering Game hides the dialog.
        /// </summary>
        protected override void NoYesClickPause(bool yes)
        {
            if (yes)
                onClose();
            else
                State = MiniGameState.Game;
        }

        /// <summary>
        /// No on the end screen hides the dialog and game-over panel but leaves the state at
        /// EndGame.
        /// </summary>
        protected override void NoYesClickEnd(bool yes)
        {
            if (yes)
                onClose();
            else
            {
                DeActivateButtonExit();
                AlphaDeActive(gameOverObj, timeFade);
                exitActive = false;
            }
        }

        /// <summary>
        /// Toggles the exit dialog and records its visibility in exitActive.
        /// </summary>
        protected override void ExitActive()
        {
            if (exitActive)
            {
                DeActivateButtonExit();
                exitActive = false;
            }
            else
            {
                ActivateButtonExit();
                exitActive = true;
            }
        }

        protected override void InitHandler()
        {

        }

        protected override void CleanupHandler()
        {

        }


        /// <summary>
        /// Builds the round's objects before the scene starts; SetData is not called here.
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
            return (SceneType.MiniGame_SeaFight);
        }

        protected override void SetStateHandler(GameState state, Action[] actions, object[] args)
        {
            switch (state)
            {
                case GameState.MiniGame_Started:
                    break;

                case GameState.MiniGame_Finished:
                    break;
            }
        }
    }
}
