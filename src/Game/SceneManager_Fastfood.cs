using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Game
{
	public class SceneManager_Fastfood : SceneManager_MiniGames
	{
		#region Fields
		public SpriteDrawData diaryImage;
		[ScenePrefixSelector()]
		public string[]							levelNames = new string[0];
		public AddStarsForScene[]					addStarsInfo = new AddStarsForScene[0];
		const int MIN_STARS_TO_WIN = 5;			// Минимальное кол-во звезд для победы на уровне
		int _addStars;		// Количество дополнительных звезд которое надо набрать
		float timeGame = 600f;					// Время в игре
		public GameObject[] tv;					// Рогачи телевизоров в комнате
		UISprite[] stars;						// Звезды в игре
		FastfoodCell[,] cells;					// Поле
		FastfoodEat[][] eats;					// Продукты
		FastfoodClient[] clientsPos;			// Позиции клиентов
		List<FastfoodOrder> orders;				// Заказы
		List<FastfoodClient> clients;			// Клиенты
		FastfoodClient firstClientTutorial;		// Обучающий клиент
		float timeSpawnEat;						// Время до спавна еды
		float timeSpawnClient;					// Время до спавна клиента
		float timeFailClick;					// Время сбрасывания количества кликов по неверному блюду
		float timeLock;							// Время блокировки кликов
		float timeHelpNotClose;					// Время, в течение которого подсказку нельзя закрыть
		int countFailClickOfTime;				// Количества кликов по неверному блюду за время FailClick
		int countFailClick;						// Количество кликов подряд по неверному блюду
		int currentStar;						// Текущая позиция следующей звезды
		public List<bool> helpShows;            // Показывали ли нам подсказку.
		Coroutine spawnEatCoroutine;			// Корутина создания еды
		CoroutineSystem.CoroutinePool orderRemoveCoroutine;	// Пул корутин для выбора заказа
		#endregion

		#region Audio
		[AudioKeySelector()]
		public string newClientSfxKey = string.Empty; // Когда пришел новый клиент
		[AudioKeySelector()]
		public string newOrderSfxKey = string.Empty; // Когда создался новый заказ
		[AudioKeySelector()]
		public string orderCompleteSfxKey = string.Empty; // Когда клиент получил свой заказ
		[AudioKeySelector()]
		public string orderFailedSfxKey = string.Empty; // Когда клиента выгонили зга долгое ожидание
		[AudioKeySelector()]
		public string clickPlateSfxKey = string.Empty; // Когда выбрали выделеное блюдо
		#endregion

		#region SceneManager_MiniGames
		public override MiniGameState State
		{
			get
			{
				return state;
			}
			set
			{
				switch (value)
				{
				case MiniGameState.Start:
					Time.timeScale = 0;
					break;
				case MiniGameState.Game:
					Time.timeScale = 1;
					break;
				case MiniGameState.Throw:
					Time.timeScale = 1;
					break;
				case MiniGameState.Pause:
					Time.timeScale = 0;
					break;
				case MiniGameState.EndGame:
					// отключаем все заказы
					foreach (var p in orders)
					{
						if (p != null)
							p.gameObject.SetActive(false);
					}
					Time.timeScale = 0;
					break;
				case MiniGameState.Help:
					Time.timeScale = 0f;
					// The help can't be closed for one second, counted in unscaled time since
					// timeScale is 0 here.
					timeHelpNotClose = 1f;
					break;
				}
				state = value;
			}
		}
		#endregion
	
		#region Diary
		public static SpriteDrawData GetDiaryImage()
		{
			SceneManager_Fastfood sm = SceneManager.instance as SceneManager_Fastfood;
			return string.IsNullOrEmpty(sm.diaryImage.atlasName) ? null : sm.diaryImage;
		}
		#endregion

		#region Обработка событий
		public void OnChangeEmotion(FastfoodClient client, Vector3 position, int id)
		{
			// если посетитель недоволен, то id будет != 0
			if (id != 0)
				return;

			if (!helpShows[4])
			{
				SetHelpPosition("Angry", SceneToGUIPosition(position + Vector3.up * 2));
				ShowHelps(new string[] { "Angry" }, false, onHelpShow, onHelpClose, null, null);
				helpShows[4] = true;
			}
		}

		public void OnOpenMood(FastfoodClient client, Vector3 position)
		{
			if (!helpShows[1])
			{
				SetHelpPosition("IconMood", SceneToGUIPosition(position - Vector3.up * 2));
				ShowHelps(new string[] { "IconMood" }, false, onHelpShow, onHelpClose, null, null);
				helpShows[1] = true;
			}
		}
		#endregion

		#region Setup
		public override void InitObjs()
		{
			base.InitObjs();
			clientsPos = new FastfoodClient[4];

			// Cells and dishes are built only on the first run; a replay reuses them after Replay
			// has unbound and hidden every dish.
			if (replayCount == 0)
			{
				// Обязательно создать перед циклом ниже!
				cells = new FastfoodCell[3, 6];
				eats = new FastfoodEat[3][];

				// 11 блюд с первого слоя
				eats[0] = new FastfoodEat[11];
				// 10 блюд со второго слоя
				eats[1] = new FastfoodEat[10];
				// 9 блюд с третьего слоя
				eats[2] = new FastfoodEat[9];

				for (int i = 0; i < 3; i++)
				{
					for (int j = 0; j < 6; j++)
					{
						cells[i, j] = new FastfoodCell(i, j);
					}
				}

				for (var i = 0; i < eats[0].Length; i++)
					eats[0][i] = new FastfoodEat(GameObject.Find("Layers/Main").transform.GetChild(i).gameObject, 0);

				for (var i = 0; i < eats[1].Length; i++)
					eats[1][i] = new FastfoodEat(GameObject.Find("Layers/Dessert").transform.GetChild(i).gameObject, 1);

				for (var i = 0; i < eats[2].Length; i++)
					eats[2][i] = new FastfoodEat(GameObject.Find("Layers/Beverages").transform.GetChild(i).gameObject, 2);
			}

			// добавляем заранее 5 напитков
			firstClientTutorial = null;

			// 15 dishes on an 18-cell tray leaves three cells for SpawnEat to fill.
			for (int i = 0; i < 5; i++)
				AddEat(2);
			// и по 5 блюд с первого и второго слоев
			for (int type = 0; type < 2; type++)
				for (int i = 0; i < 5; i++)
					AddEat(type);

			for (int i = 0; i < 4; i++)
			{
				clientsPos[i] = new FastfoodClient(                          
					GameObject.Find("Layers/ClientPosition/Client" + (i + 1)).transform);

				clientsPos[i].onChangeEmotionCallback += OnChangeEmotion;
				clientsPos[i].onOpenMoodCallback += OnOpenMood;
			}

			// Hint flags are added once, so hints already shown stay shown across replays.
			if (replayCount == 0)
			{
				for (int i = 0; i < 8; i++)
					helpShows.Add(false);
			}

			foreach (var p in tv)
				p.SetAlpha(0f);

			// Started by name so Replay can stop it before it starts again here.
			StartCoroutine("TV");
		}

		public override void SetData()
		{
			orders = new List<FastfoodOrder>();
			clients = new List<FastfoodClient>();
			State = MiniGameState.Game;
			timeSpawnClient = 9f;
			stars = (UI_HUD.current as HUD_Fastfood).stars;

			// скрываем все звереды
			foreach (var p in stars)
				p.gameObject.SetActive(false);

			// Время игры 10 минут
			timeGame = 600f;
		}

		public override void Replay()
		{
			// Pending order removals and dish spawns are stopped first so they cannot write into
			// cells, orders or stars after the reset.
			orderRemoveCoroutine.Stop();

			if (spawnEatCoroutine != null)
				StopCoroutine(spawnEatCoroutine);
			StopCoroutine("TV");

			replayCount++;

			foreach (var p in eats)
				foreach (var q in p)
				{
					RegisterCellInDish(q, null);
					if (q.Cell != null)
						q.Cell.Eat = null;
					q.Order = null;
					// Out of the hand of a spawn stopped mid-animation, which goes below.
					q.obj.transform.parent = null;
					q.obj.SetActive(false);
				}
			Destroy(GameObject.Find("Hand(Clone)"));

			// удаляем клиентов
			foreach (var p in clients)
				p.Remove();

			// удаляем заказы
			foreach (var p in orders)
				Destroy(p.gameObject);

			currentStar = 0;
			InitObjs();
			SetData();
		}
		#endregion

		#region Взаимодействие с едой
		public void OnClickDish(FastfoodDish dishObject)
		{
			if (State != MiniGameState.Game)
				return;

			SelectEat(dishObject.cell.Eat);
		}

		public void RegisterCellInDish(FastfoodEat eat, FastfoodCell cell)
		{
			FastfoodDish d = eat.obj.GetComponent<FastfoodDish>();
			d.cell = cell;
		}

		public FastfoodCell GetCellFromDish(FastfoodEat eat)
		{
			FastfoodDish d = eat.obj.GetComponent<FastfoodDish>();
			return d.cell;
		}
		#endregion

		#region Обновление
		protected override void Update()
		{
			base.Update();

			switch (State)
			{
			case MiniGameState.Start:
				break;
			case MiniGameState.Game:
				if (clients == null)
				{
					State = MiniGameState.Start;
					break;
				}

				// если время закончилось, то выходим на заключительный экран
				timeGame -= Time.deltaTime;

				if (timeGame <= 0f)
				{
					// если мы набрали больше минипорога звезд, то мы победили.
					EndByFullStars();
				}


				if (timeFailClick > 0)
					timeFailClick -= Time.deltaTime;

				timeSpawnEat += Time.deltaTime;

				// The client spawn timer stays frozen while the first tutorial client waits for
				// its order.
				if (firstClientTutorial == null)
					timeSpawnClient += Time.deltaTime;
				// если прошло слишком много времени, просто сбрасывается количество неуместных кликов
				if (timeFailClick <= 0f)
				{
					countFailClickOfTime = 0;
					timeFailClick = -1;
				}

				// добавление еды
				if (timeSpawnEat >= 3f)
				{
					SpawnEat();
					timeSpawnEat -= 3f;
				}

				// добавление клиентов
				if (timeSpawnClient >= 10f)
				{
					AddClient();
					timeSpawnClient = 0;
				}

				// обновление и удаление клиентов
				for (int i = 0; i < clients.Count; i++)
				{
					if (clients[i].State != FastfoodClientState.Empty)
					{
						clients[i].Update();
					}
					else
					{
						// вычитание звезды, если клиент ушел без заказа
						if (clients[i].GetStar() == -1)
						{
							// If no full or half star is found scanning back, pos stays 0 and the
							// hint is placed over the first star; nothing is subtracted in that
							// case.
							int pos = 0;
							// Walks back from the last shown star and downgrades only the newest
							// non-empty one by one step: full becomes half, half becomes empty.
							for (int star = currentStar - 1; star >= 0; star--)
							{
								if (stars[star].spriteName == "full_star")
								{
									stars[star].spriteName = "half_star";
									pos = star;
									break;
								}
								else if (stars[star].spriteName == "half_star")
								{
									stars[star].spriteName = "empty_star";
									pos = star;
									break;
								}
							}

							if (!helpShows[6])
							{
								SetHelpPosition("LostClient", stars[pos].transform.position + Vector3.up * 4.5f);
								ShowHelps(new string[] { "LostClient" }, false, onHelpShow, onHelpClose, null, null);
								helpShows[6] = true;
							}
						}

						if (clients[i].Order != null)
						{
							AudioSourceExtended.Play(transform.position, orderFailedSfxKey);
							orderRemoveCoroutine.Run(OrderRemove(clients[i].Order, false));
							// Detaching the client lets OrderRemove finish on the order without
							// touching this client again.
							clients[i].Order.client = null;
						}
						// The client is removed while iterating, so the index is stepped back to
						// avoid skipping the next client.
						clients.RemoveAt(i);
						i--;
					}
				}
				break;
			case MiniGameState.Throw:
				timeLock -= Time.deltaTime;
				if (timeLock <= 0f)
				{
					State = MiniGameState.Game;
					UI_Cursor.State = UI_Cursor.CursorState.Default;
				}
				break;
			case MiniGameState.Pause:
				break;
			case MiniGameState.EndGame:
				break;
			case MiniGameState.Help:
				// картинка являетс тач блокером, просто закрываем при клике
				timeHelpNotClose -= Time.unscaledDeltaTime;
				if (timeHelpNotClose <= 0f && Input.GetMouseButtonUp(0))
				{
					CloseCurrentHelp();
				}
				break;
			}
		}
		#endregion

		#region Звезды
		// Добавление звезды, если закончились звезды, то выходим на заключительный экран
		void ShowStar(FastfoodClient client)
		{
			int star = client.GetStar();

			if (star != -1)
			{
				if (!helpShows[5])
				{
					SetHelpPosition("AddStar", stars[0].transform.position + Vector3.up * 4.5f);
					ShowHelps(new string[] { "AddStar" }, false, onHelpShow, onHelpClose, null, null);
					helpShows[5] = true;
				}

				// The win-goal hint text is picked by this scene's place in levelNames, starting
				// at Win1; a prefix not in the list falls back to Win1.
				if (!helpShows[7])
				{
					int number = 1;
					string currentLevelPrefix = GameManager.ScenePrefix;
					for (int i = 0; i < levelNames.Length; i++)
					{
						if (levelNames[i].Equals(currentLevelPrefix))
						{
							number = i + 1;
							break;
						}
					}

					string levelNameForHelp = "Win" + number.ToString();
					MoveHelpToGUICamera(levelNameForHelp);
					SetHelpParameters(levelNameForHelp, MIN_STARS_TO_WIN + _addStars);
					ShowHelps(new string[] { levelNameForHelp }, true, 0.5f, onHelpShow, onHelpClose, null, null);
					helpShows[7] = true;
				}

				if (star == 2)
				{
					stars[currentStar].spriteName = "full_star";
					Messenger.Broadcast(GameEvent.OnAccumItem.ToString(), "FASTFOODSTAR", 1);
				}
				if (star == 1)
					stars[currentStar].spriteName = "half_star";
				if (star == 0)
					stars[currentStar].spriteName = "empty_star";

				stars[currentStar].gameObject.SetActive(true);
				currentStar++;

				// Fifteen results, one per star sprite, end the game at once whatever time
				// remains.
				if (currentStar == 15)
					EndByFullStars();
			}
		}

		// Wins with at least MIN_STARS_TO_WIN plus the scene bonus full stars, and ends the game.
		void EndByFullStars()
		{
			// The count is made by sprite name, so stars later downgraded by lost clients
			// no longer count as full; stars hidden since a replay are not counted.
			float fullStars = 0f;

			foreach (var p in stars)
				if (p.gameObject.activeSelf && p.spriteName == "full_star")
					fullStars++;

			if (fullStars >= MIN_STARS_TO_WIN + _addStars)
			{
				onComplete();
			}
			else
				onEnd();

			State = MiniGameState.EndGame;
		}
		#endregion

		#region Клиенты и продукты
		// при выборе по неверному продукту, если так делать много и произошел сброс времени, то просто блокируем клики
		void SelectEat(FastfoodEat eat)
		{
			bool result = false;
			FastfoodOrder order = null;

			// посмотреть, есть ли такое блюда в заказах
			foreach (var o in orders)
			{
				for (int i = 0; i < o.eats.Count; i++)
				{
					// Only dishes still claimed by an order count; an unclaimed dish on the tray
					// is a wrong click.
					if (eat == o.eats[i] && o.eats[i].Order != null)
					{
						// удаляем выделенное блюдо
						RegisterCellInDish(eat, null);
						// The dish is freed from its cell before the order is checked, so the cell
						// can be refilled at once.
						eat.Cell.Eat = null;
						eat.Cell = null;

						// вычеркиваем текст у заказа
						order = eat.Order.CrossOutText(eat.name);
						// включаем флаг, чтобы не засчитывать неверный клик
						result = true;
						countFailClick = 0;
						break;
					}
				}
			}

			if (!result)
			{
				countFailClickOfTime++;
				countFailClick++;

				if (timeFailClick == -1f)
					timeFailClick = 1f;

				// Two wrong clicks within one second, or three in a row, lock input for the
				// dispatcher's inactive time through the Throw state.
				if (countFailClickOfTime >= 2 || countFailClick >= 3)
				{
					State = MiniGameState.Throw;
					timeLock = InputDispatcher.instance.inactiveTime;
					UI_Cursor.State = UI_Cursor.CursorState.Inactive;

					countFailClickOfTime = 0;
					timeFailClick = -1;
					countFailClick = 0;
				}
			}
			else
			{
				AudioSourceExtended.Play(transform.position, clickPlateSfxKey);
			}

			if (order != null)
			{
				orderRemoveCoroutine.Run(OrderRemove(order, true));
				AudioSourceExtended.Play(transform.position, orderCompleteSfxKey);
			}
		}

		// для каждого типа продуктов брать случайный продукт, который не используется
		FastfoodEat GetEmptyEat(int typeEat, out int x, out int y)
		{
			// нет смысла делать проверку на случайный продукт, если нет пустых ячеек
			var emptyCell = GetEmptyCells();

			// нет места для продуктов
			if (emptyCell.Count == 0)
			{
				x = -1; y = -1;
				return null;
			}

			int index = -1;
			// случайный выбор того, который был не занят
			do
			{
				// Assumes at least one dish of this type is off the tray; if every dish of the
				// type has a cell, this loop never ends.
				index = Random.Range(0, eats[typeEat].Length);
			} while (eats[typeEat][index].Cell != null);

			int cellIndex;
			int idSafety = 0;
			bool suitable;
			// пока не найдена подходящая для спавна еда для типа 
			do
			{
				// выбор случайной ячейки
				suitable = true;
				// Tries random empty cells until a drink has no drink directly above or below;
				// after 50 tries the last pick is used anyway.
				cellIndex = Random.Range(0, emptyCell.Count);
				x = emptyCell[cellIndex].X;
				y = emptyCell[cellIndex].Y;
				idSafety++;

				// если это напитки, то их запрещено спавнить друг под другом
				if (typeEat == 2)
				{
					// если ячейка выше не пуста и там спавнится напиток
					if (y > 0 && cells[x, y - 1].Eat != null && cells[x, y - 1].Eat.type == 2)
						suitable = false;

					// если ниже не пуста и там спавнится напиток
					if (y < 5 && cells[x, y + 1].Eat != null && cells[x, y + 1].Eat.type == 2)
						suitable = false;
				}

				// защита от зацикливания
				if (idSafety > 50)
					break;
			} while (!suitable);

			return eats[typeEat][index];
		}

		// Добавить к случайному месту еду одного типа
		void AddEat(int typeEat)
		{
			int x, y;
			FastfoodEat emptyEat = GetEmptyEat(typeEat, out x, out y);
			// Called before the null check, so a full tray would pass a null eat and an index of
			// -1 here; InitObjs fills 15 of the 18 cells, which keeps room available at that
			// point.
			RegisterCellInDish(emptyEat, cells[x, y]);
			// emptyEat будет равно null, только когда нет ни одной пустой клетки
			if (emptyEat != null)
			{
				cells[x, y].Eat = emptyEat;
			}
		}

		// добавление случайное еды по всему полю, но не на остальные продукты
		void SpawnEat()
		{
			// подсчет типов продуктов, которые есть на поле
			List<int> countEat = new List<int>();

			for (int i = 0; i < 3; i++)
				countEat.Add(0);

			foreach (var p in cells)
				if (p.Eat != null)
					countEat[p.Eat.type]++;

			int type = -1;
			// выбор того типа еды, который сейчас присутствует на поле меньше остальных
			int min = int.MaxValue;
			for (int i = 0; i < countEat.Count; i++)
			{
				if (countEat[i] < min)
				{
					min = countEat[i];
					type = i;
				}
			}

			int x, y;
			FastfoodEat eat = GetEmptyEat(type, out x, out y);

			if (eat != null)
			{
				// запуск анимации, чтобы выкладывать только при завершении анимации
				spawnEatCoroutine = StartCoroutine(SpawnEat(x, y, eat));
			}
		}
		#endregion

		#region Создание заказа, клиента, нахождение пустых ячеек

		// создание заказа
		public FastfoodOrder AddOrder(int numbPlace)
		{
			// No more than three orders at once; null is returned when full, and the caller must
			// handle that.
			if (orders.Count < 3)
			{
				FastfoodOrder order = (UI_HUD.current as HUD_Fastfood).AddOrder();
				orders.Add(order);

				if (!helpShows[2])
				{
					MoveHelpToGUICamera("NewOrder");
					SetHelpParameters("NewOrder", numbPlace);
					ShowHelps(new string[] { "NewOrder" }, false, onHelpShow, onHelpClose, null, null);
					helpShows[2] = true;
				}

				if (!helpShows[3])
				{
					MoveHelpToGUICamera("FindDishes");
					ShowHelps(new string[] { "FindDishes" }, false, 0.3f, onHelpShow, onHelpClose, null, null);
					helpShows[3] = true;
				}

				AudioSourceExtended.Play(transform.position, newOrderSfxKey);

				return order;
			}

			return null;
		}

		// добавление клиента на пустое место, можно и без этого, но так рисовать намного проще
		public void AddClient()
		{
			var pos = new List<int>();
			for (int i = 0; i < clientsPos.Length; i++)
			{
				if (clientsPos[i].State == FastfoodClientState.Empty)
				{
					pos.Add(i);
				}
			}

			if (pos.Count == 0)
				return;

			int seat = pos[Random.Range(0, pos.Count)];
			clientsPos[seat].CreateClient();
			clients.Add(clientsPos[seat]);

			if (!helpShows[0])
			{
				// clients[0] is the first client only because this hint runs when the list gets
				// its first entry.
				firstClientTutorial = clients[0];
				firstClientTutorial.FirstClient();
				SetHelpPosition("NewClient", SceneToGUIPosition(clientsPos[seat].GetPosition()));
				ShowHelps(new string[] { "NewClient" }, false, onHelpShow, onHelpClose, null, null);
				helpShows[0] = true;
			}

			AudioSourceExtended.Play(transform.position, newClientSfxKey);
		}

		// найти пустые ячейки, можно было сделать изменением типа 
		public List<FastfoodCell> GetEmptyCells()
		{
			var result = new List<FastfoodCell>();

			foreach (var p in cells)
				if (p.Eat == null)
					result.Add(p);

			return result;
		}

		// найти пустые еды, можно было сделать изменением типа
		public List<FastfoodEat> GetEmptyEats()
		{
			var result = new List<FastfoodEat>();

			foreach (var p in eats)
				foreach (var q in p)
					if (q.Order == null && q.Cell != null)
						result.Add(q);

			return result;
		}

		public int GetStarNumb()
		{
			return currentStar;
		}

		public void onHelpShow()
		{
			State = MiniGameState.Help;
		}
		public void onHelpClose()
		{
			State = MiniGameState.Game;
		}
		#endregion

		#region Корутины
		IEnumerator SpawnEat(int x, int y, FastfoodEat eat)
		{
			// запуск анимации руки
			var hand = Object.Instantiate(Resources.Load<GameObject>("Hand"));
			// Sorting order falls as the row and column grow, e.g. cell (1,2) gives -7 for the
			// dish and -8 for the hand, so the hand draws just behind its dish.
			hand.transform.FindChild("hand").gameObject.GetComponent<tk2dTiledSprite>().SortingOrder = -y * 3 - x - 1;

			// костыль: блюда с одним SortingOrder могут перекрыть то, что перед ними
			eat.obj.GetComponent<tk2dTiledSprite>().SortingOrder = -y * 3 - x;
			hand.transform.localScale = cells[x, y].obj.transform.localScale;
			hand.transform.position = cells[x, y].obj.transform.position +
				(Vector3.right * 4f + Vector3.up * 3f) * hand.transform.localScale.x;
			eat.obj.SetActive(true);
			eat.obj.transform.parent = hand.transform.FindChild("hand/Food");
			eat.obj.transform.localPosition = Vector3.zero;
			eat.obj.transform.localScale = Vector3.one;

			// WaitForSeconds uses scaled time, so the animation stops while a help or pause sets
			// timeScale to 0.
			yield return new WaitForSeconds(0.33f);

			// The dish is bound to the cell only after the hand animation has run 0.33 seconds, so
			// it cannot be clicked or counted while it is being carried.
			RegisterCellInDish(eat, cells[x, y]);
			cells[x, y].Eat = eat;
			hand.transform.FindChild("hand").gameObject.GetComponent<tk2dTiledSprite>().SortingOrder = eat.obj.GetComponent<tk2dTiledSprite>().SortingOrder - 1;

			yield return new WaitForSeconds(0.67f);

			Destroy(hand);
		}

		IEnumerator OrderRemove(FastfoodOrder del, bool ok)
		{
			// Any finished or failed order ends the tutorial hold, so client spawn timing resumes
			// in Update.
			firstClientTutorial = null;

			if (ok)
			{
				// остановка анимации недовольного клиента
				del.client.StopMoodDown();

				// анимация удаления наполнения
				yield return new WaitForSeconds(1f);

				del.client.OrderMade();
				ShowStar(del.client);
			}

			// у оставшихся клиентов обновляются заказы
			foreach (var p in del.eats)
			{
				// Freeing the dishes here lets the same dishes be claimed by later orders and
				// returned by GetEmptyEats.
				p.Order = null;
			}

			if (ok)
			{
				del.ok.SetActive(true);

				del.ok.SetAlpha(0f);
				del.ok.TweenAlpha(1f, 0.3f);
			}
			else
			{
				del.fail.SetActive(true);

				del.fail.SetAlpha(0f);
				del.fail.TweenAlpha(1f, 0.3f);
			}

			del.black.gameObject.TweenAlpha(0.3f, 1f);

			float timeLeft = ok ? 2f : 5f;
			// The result panel stays up for 2 seconds after success or 5 after failure, or until
			// the order is clicked; Time.deltaTime is scaled, so the wait freezes while a help or
			// pause sets timeScale to 0.
			while (timeLeft > 0)
			{
				timeLeft -= Time.deltaTime;
				if (del.click)
					break;

				yield return new WaitForSeconds(Time.deltaTime);
			}


			(UI_HUD.current as HUD_Fastfood).RemoveOrder(del);

			yield return new WaitForSeconds(1.5f);

			// The order leaves the list only 1.5 seconds after the HUD removes it, so AddOrder
			// still counts it toward the limit of three until then.
			orders.Remove(del);
		}

		// Включение телевизоров
		IEnumerator TV()
		{
			int tvNumb = 0;

			while (true)
			{
				tv[tvNumb].TweenAlpha(1f, 0.5f);
				yield return new WaitForSeconds(7f);
				tv[tvNumb].TweenAlpha(0f, 0.5f);
				tvNumb++;

				if (tvNumb == tv.Length)
					tvNumb = 0;
			}
		}
		#endregion


		#region Pause
		protected override void NoYesSelect(bool yes)
		{
			base.NoYesSelect(yes);
			buttonYes.SetActive(yes);
			buttonNo.SetActive(!yes);
		}

		protected override void NoYesClickPause(bool yes)
		{
			if (yes)
			{
				// выход из игры
				onClose();
			}
			else
			{
				// продолжить игру
				State = MiniGameState.Game;
			}
		}
		protected override void NoYesClickEnd(bool yes)
		{
			if (yes)
			{
				// выход из игры
				onClose();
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
		#endregion

		[System.Serializable]
		public class AddStarsForScene
		{
			[ScenePrefixSelector()]
			public string scenePrefix = string.Empty;
			public int addStars;
		}

		#region SceneController
		protected override void InitHandler()
		{
			TM_Timer.Init();
			orderRemoveCoroutine = new CoroutineSystem.CoroutinePool(this);

			// Установка кол-ва дополнительных звезд для данной волны
			string currentLevelPrefix = GameManager.ScenePrefix;
			foreach(var p in addStarsInfo)
			{
				// The first matching prefix wins; with no match _addStars keeps its default 0.
				if(p.scenePrefix.Equals(currentLevelPrefix))
				{
					_addStars = p.addStars;
					break;
				}
			}		
		}

		protected override void CleanupHandler()
		{
			orderRemoveCoroutine.Cleanup();
		}

		protected override void ScenePreprocessHandler()
		{
			InitObjs();
		}

		protected override void ScenePostprocessHandler()
		{
			// если мы выставляем Start, то время ставится на паузу,
			// но к игре переходить нельзя, поэтому устанавливаем просто pause
			if (State != MiniGameState.Pause)
				State = MiniGameState.Pause;
		}

		protected override SceneType GetSceneTypeHandler()
		{
			return SceneType.MiniGame_Fastfood;
		}

		protected override void SetStateHandler(GameState state, System.Action[] actions, object[] args)
		{
			switch(state)
			{
			case GameState.MiniGame_Started:
				break;

			case GameState.MiniGame_Finished:
				break;
			}
		}

		protected override bool ShowSkipButton_Technical()
		{
			return base.ShowSkipButton_Technical();
		}

		protected override void OnSkip_Technical()
		{
			HUD_Base hud = UI_HUD.current as HUD_Base;
			if(hud.isPauseOpened)
			{
				hud.ClosePause(OnSkip_Technical);
				return;
			}

			if(hud.isDiaryOpened)
			{
				hud.CloseDiary(OnSkip_Technical);
				return;
			}

			base.OnSkip_Technical();
		}
		#endregion
	}
}
