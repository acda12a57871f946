/*
 * Runs a day-based stock trading mini-game over four ExchangeAction stocks, with a cash balance
 * (funds) and a total worth (fortune). Each frame, Update moves the day timer and slides scheduled
 * events along a timeline toward the "today" marker; on its day an event is applied to the stocks,
 * shows breaking news in the ticker and plays its animation. ChangeDay ages the events, advances
 * every stock, takes tax, spawns new events, shows tutorial helps and starts the win/lose check.
 * InitObjs must run before SetData, because it builds the parameters, the actions array and the
 * events list that SetData's first ChangeDay uses. Replay unsubscribes the handlers, then reruns
 * both.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using MathAdv;

namespace Game
{
	public class SceneManager_Exchange : SceneManager_MiniGames
	{
		/// <summary>
		/// Resource path, without file extension, of the XML text asset that LoadParameters parses
		/// into parameters.
		/// </summary>
		private const string DATA_XML_RESPATH = "Parameters/Exchange";

		// Button
		public string qExitToMainMenuKey = "QExitToMainMenu";
		public string qAnswerYesKey = "QAnswerYes";
		public string qAnswerNoKey = "QAnswerNo";
		public string qShowTutorialKey = "QShowTutorial";
		/// <summary>
		/// Only the element at index 0 of each button array is switched on again in this class,
		/// when a Buy or Sell help is shown; InitObjs switches all of them off.
		/// </summary>
		public ExchangeButton[] buttonBuys;
		public ExchangeButton[] buttonSells;
		public tk2dTextMesh[] quantity;
		public tk2dTextMesh[] purshasePrice;
		public tk2dTextMesh[] profit;
		public UIRoot uiRoot;
		public UILabel fortuneText;
		public UILabel fundsText;
		public UILabel  dayNumbText;
		public UILabel  textSpecifyEvent;
		public UILabel windowText;
		public UILabel tickerText;
		/// <summary>
		/// Parent of the event icons: every entry in parameters.events needs a child with the same
		/// name, or the Find in InitObjs returns null and the lookup throws.
		/// </summary>
		public Transform mindEventsObj;
		public Transform cursorObj;
		public Transform textChangePosLeft;
		public Transform textChangePosRight;
		public Transform tickerRightPos;
		public GameObject leftMind;
		/// <summary>
		/// rightMind is where each new event icon starts; its x distance from todayMind gives
		/// lenghtMindLine.
		/// </summary>
		public GameObject rightMind;
		public GameObject todayMind;
		public UISprite clock;
		public ExchangeParameters parameters;
		public SinFlow sinFlow;
		public int dayNumb = 0;
        /// <summary>
        /// Tutorial flag, set by the answer to the opening question: days 1 to 3 then last a
        /// quarter of DayTime, and the manual day skip stays locked until day 4.
        /// </summary>
        public bool education = false;
		[AudioKeySelector]
		public string onBreakingNewsSfxKey = string.Empty;
		[AudioKeySelector]
		public string onSkipDaySfxKey = string.Empty;
		[AudioKeySelector]
		public string onBuySellSfxKey = string.Empty;

		/// <summary>
		/// Scales both axes of the sinFlow marker speed in MindLineUpdate.
		/// </summary>
		public float baseMarkerSpeed = 1.0f;

        public string dayNumberKey = "Exchange_DayNumber";
        public string breakingNewsPrefixKey = "Exchange_BreakingNews";
        public string stockIncreasedKey = "Exchange_StockIncreased";
        public string stockDecreasedKey = "Exchange_StockDecreased";
        public string fortuneKey = "Exchange_Fortune";
        public string fundsKey = "Exchange_Funds";
        public string stockBoughtKey = "Exchange_Bought";
        public string stockSoldKey = "Exchange_Sold";
        public string paidTaxKey = "Exchange_Tax";
        public ExchangeLocalizeInfo localizeData = new ExchangeLocalizeInfo();

		/// <summary>
		/// One floating money label shared by all three Animation coroutines; ChangeDay stops the
		/// others before starting the tax one so they do not fight over it.
		/// </summary>
		private GameObject textChangeFunds = null;
		/// <summary>
		/// Four stocks; MindLineUpdate uses the index as the company id: 0 SH/agro, 1 oil, 2 auto,
		/// 3 air.
		/// </summary>
		private ExchangeAction[] actions;
		/// <summary>
		/// Events currently on the timeline; dayThere counts days until the event happens, and the
		/// event is dropped once it reaches -3.
		/// </summary>
		private List<ExchangeParametersEvent> events;
		/// <summary>
		/// Seconds elapsed in the current day, on scaled time, so it stops whenever timeScale is 0;
		/// ChangeDay resets it.
		/// </summary>
		private float timeDay = 0;
		private float lenghtMindLine;
		private float dayTime;
		/// <summary>
		/// True only for the ChangeDay call made inside SetData; it blocks tax and forces an event
		/// to be created.
		/// </summary>
		private bool firstChangeDay;
		/// <summary>
		/// Set by the first buy or sell click; until then no tax is taken.
		/// </summary>
		private bool firstBuy = false;
		/// <summary>
		/// Bounds, inclusive, of the random number of days between new events, and the countdown to
		/// the next one.
		/// </summary>
		private int minDayCreateEvent;
		private int maxDayCreateEvent;
		private int currentDayCreateEvent;
		/// <summary>
		/// Counts down from parameters.ChangeEventRate once per day; the window narrows only on the
		/// day it equals exactly 0, so it narrows once per SetData.
		/// </summary>
		private int eventRateDay;
		private int fortune;
		private int funds;
        private bool breakingNewsSfxPlayedThisDay = false;

        public int Fortune
		{
			get { return fortune;}
			set 
			{ 
				fortune = value;
                fortuneText.SetText(fortuneKey, new string[] { "amount" }, new object[] { fortune });
			}		
		}

		/// <summary>
		/// The setter recomputes fortune as funds plus the sum of every action's GetFortune,
		/// rounded. Example: funds 150 with holdings worth 30.4 and 20 gives 200.4, shown as 200.
		/// The actions array must exist before Funds is assigned.
		/// </summary>
		public int Funds
		{
			get { return funds;}
			set 
			{ 
				funds = value;
                fundsText.SetText(fundsKey, new string[] { "amount" }, new object[] { funds });

                float fortune = 0;
                foreach (var action in actions)
                    fortune += action.GetFortune();
                fortune += funds;
                Fortune = Mathf.RoundToInt(fortune);
			}		
		}

        /// <summary>
        /// Broadcasts the change before storing the new value. Example: going from 3 to 4 sends 1;
        /// the reset to 0 in InitObjs after day 7 sends -7.
        /// </summary>
        private int DayNumb
        {
            get { return dayNumb; }
            set 
            { 
                Messenger.Broadcast<string, int>(GameEvent.OnAccumItem.ToString(), "EXCHANGEDAYS", value - dayNumb);
                dayNumb = value; 
                dayNumbText.SetText(dayNumberKey, new string[] { "number_of_day" }, new object[] { dayNumb }); 
            }
        }

		/// <summary>
		/// Every state except Game sets timeScale to 0, which freezes timeDay, GameEnd's wait and
		/// AnimationTax, while AnimationBuy and AnimationSell keep running on unscaled time. The
		/// side effects run before state is stored.
		/// </summary>
		public override MiniGameState State
		{
			get { return state; }
			set {
				switch (value) {
				case MiniGameState.Start :
					Time.timeScale = 0;
					UI_Cursor.enable = true;
					buttonExit.GetComponent<ExchangeButton>().Active = false;
					break;
				case MiniGameState.Game :
					Time.timeScale = 1;
					exitObj.SetActive(false);
					UI_Cursor.enable = false;
					buttonExit.GetComponent<ExchangeButton>().Active = true;
					break;
				case MiniGameState.Pause :
					Time.timeScale = 0;
					exitObj.SetActive(true);
					windowText.SetText(qExitToMainMenuKey);
					break;
				case MiniGameState.EndGame :
					Time.timeScale = 0;
					UI_Cursor.enable = true;
					break;
				case MiniGameState.Help :
					Time.timeScale = 0;
					UI_Cursor.enable = true;
					break;
                case MiniGameState.EducationQuest:
                    Time.timeScale = 0;
                    exitObj.SetActive(true);
                    windowText.SetText(qShowTutorialKey);
                    break;
				}

				state = value;
			}
		}

		/// <summary>
		/// Resets the game: it loads the parameters, binds and hides the event icons, creates fresh
		/// actions, sets cash to 200 and day 0, and disables the trade buttons. The Fortune
		/// assignment after Funds overwrites the value that the Funds setter computed.
		/// </summary>
		public override void InitObjs ()
		{
			base.InitObjs();

			exitObj.SetAlpha(1);

			// Enters Start, which freezes time until SetData opens the tutorial question.
			State = MiniGameState.Start;

			events = new List<ExchangeParametersEvent>();
			LoadParameters();
			foreach (var eventParam in parameters.events)
			{
				eventParam.obj = mindEventsObj.Find(eventParam.name).gameObject;
				eventParam.obj.SetAlpha(0);
			}

			actions = new ExchangeAction[4];
			for (int i = 0; i < 4; ++i) { actions[i] = new ExchangeAction(i); }

			Funds = 200;
			Fortune = 200;

			foreach (var but in buttonBuys)
				but.Active = false;
			foreach (var but in buttonSells)
				but.Active = false;

			// Length of the timeline, used as the divisor for event scale and alpha in
			// MindLineUpdate.
			lenghtMindLine = rightMind.transform.position.x - todayMind.transform.position.x;
            DayNumb = 0;
		}

		/// <summary>
		/// Subscribes the click handlers and runs the first ChangeDay, which moves the day to 1 and
		/// creates the first event. The lines after it override the countdown that ChangeDay drew:
		/// with currentDayCreateEvent set to 1, the next ChangeDay decrements it to 0 and creates a
		/// second event on day 2. After that, events come every 3 days until eventRateDay narrows
		/// the window.
		/// </summary>
		public override void SetData ()
		{
			// Shows the tutorial question through exitObj; onButtonClickExitYes and
			// onButtonClickExitNo answer it.
			State = MiniGameState.EducationQuest;
			UI_Cursor.enable = false;

			ExchangeButton.onExchangeButtonClickNum += onButtonClickNum;
			buttonExit.GetComponent<ExchangeButton>().onExchangeButtonClick += onButtonClickExit;
			buttonYes.GetComponent<ExchangeButton>().onExchangeButtonClick += onButtonClickExitYes;
			buttonNo.GetComponent<ExchangeButton>().onExchangeButtonClick += onButtonClickExitNo;

			firstChangeDay = true;
			ChangeDay();
			minDayCreateEvent = maxDayCreateEvent = 3;
			currentDayCreateEvent = 1;
			eventRateDay = parameters.ChangeEventRate;
		}

		/// <summary>
		/// Unsubscribes first because SetData subscribes again; skipping this would fire every
		/// handler twice per click.
		/// </summary>
		public override void Replay ()
		{
			ExchangeButton.onExchangeButtonClickNum -= onButtonClickNum;
			buttonExit.GetComponent<ExchangeButton>().onExchangeButtonClick -= onButtonClickExit;
			buttonYes.GetComponent<ExchangeButton>().onExchangeButtonClick -= onButtonClickExitYes;
			buttonNo.GetComponent<ExchangeButton>().onExchangeButtonClick -= onButtonClickExitNo;

			foreach (var act in actions)
				act.Destroy();
			foreach (var eventParams in events)
				eventParams.obj.transform.position += Vector3.right * 90;

			InitObjs();
			SetData();
		}

		protected override void Update()
		{
			base.Update();

			// The tooltip is hidden every frame and shown again only while the cursor is over an
			// event icon during Game.
			textSpecifyEvent.gameObject.SetActive(false);

			// Raycast handling is skipped while State holds the enum's zero value.
			if (State != default(MiniGameState))
			{
				var ray = Camera.main.ScreenPointToRay (Input.mousePosition); 
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit))
				{
					// The 3D cursor follows the hit point, flattened to z 0, except over OutBorder
					// or an event icon.
					if (hit.collider.name != "OutBorder" && hit.collider.transform.parent.name != "MindEvent")
					{
						var point = hit.point;
						point.z = 0;
						cursorObj.position = point;
					}
					UI_Cursor.enable = false;

					if (hit.collider.transform.parent.name == "MindEvent")
						UI_Cursor.enable = true;

					if(State == MiniGameState.Game)
					{
						// The day can be skipped by releasing the mouse over the "time" collider,
						// but only after 1.2 seconds of the current day have passed.
						if (timeDay > 1.2f && hit.collider.name == "time" && Input.GetMouseButtonUp(0))
						{
                            if (DayNumb > 3 || !education)
                            {
                                AudioSourceExtended.Play(transform.position, this.onSkipDaySfxKey);
                                ChangeDay();
                            }
						}

						if (hit.collider.transform.parent.name == "MindEvent")
						{
							textSpecifyEvent.transform.position = hit.point + Vector3.up * 3;
							textSpecifyEvent.gameObject.SetActive(true);
                            var eventParam = localizeData.GetEventInfo(hit.collider.name);
                            if (eventParam != null)
                                textSpecifyEvent.SetText(eventParam.nameKey);
						}
					}
				}
				else
					UI_Cursor.enable = true;
			}

			switch (State)
			{
			case MiniGameState.Start :
				break;
			case MiniGameState.Game :
				timeDay += Time.deltaTime;
				// Clock fill runs from 1 down to 0 over the day. Example: dayTime 20 with timeDay
				// 5 gives 0.75.
				clock.fillAmount = (dayTime - timeDay) / dayTime;
				if (timeDay >= dayTime)
				{
					ChangeDay();
				}

				foreach (var act in actions)
					act.Update();
				MindLineUpdate();
				// The ticker scrolls left at 5 units per second and jumps back to tickerRightPos
				// once its x falls below 13.
				tickerText.transform.position = new Vector3(tickerText.transform.position.x -  Time.deltaTime * 5,tickerRightPos.position.y, 0);
				tickerText.pivot = UIWidget.Pivot.Right;
				if (tickerText.transform.position.x < 13)
				{
					tickerText.transform.position += Vector3.right * (tickerRightPos.position.x - tickerText.transform.position.x);
				}
				tickerText.pivot = UIWidget.Pivot.Left;
				break;
			case MiniGameState.Pause :
				break;
			case MiniGameState.EndGame :
				break;
			case MiniGameState.Help:
				// In Help a click anywhere closes the help, except for the Buy and Sell helps,
				// which onButtonClickNum closes when the requested trade is done.
				if (Input.GetMouseButtonUp(0) && !CurrentHelpIs("Buy") && !CurrentHelpIs("Sell"))
				{
					CloseCurrentHelp();
				}
				break;
			}
		}

		private void LoadParameters()
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ExchangeParameters));
			var textAsset = Resources.Load<TextAsset>(DATA_XML_RESPATH);

			// Deserializes the parameters from the text asset's contents.
			parameters = UsefulBase.SerializationBase.XmlSerialization.Deserialize<ExchangeParameters>(textAsset.text);
		}

		/// <summary>
		/// Ends the current day, in this order: apply today's events, age all events, advance the
		/// stocks, take tax, set the new day length, maybe spawn an event, restart the ticker,
		/// check for the game end, and show the tutorial helps for the new day.
		/// </summary>
		private void ChangeDay()
		{
			DayNumb++;
			// Events whose day is today are passed to every action before aging; MindLineUpdate
			// may already have activated them a third of the way into the day.
			foreach (var action in actions)
			{
				foreach (var eventParam in events)
				{
					if (eventParam.dayThere == 0)
					{
						action.ActivateEvent(eventParam);
					}
				}
			}

			foreach (var param in events)
			{
				// An event created with dayThere 2 reaches 0 two ChangeDay calls later and stays
				// visible until it reaches -3.
				param.dayThere--;
			}

			for (int i = 0; i < events.Count; ++i)
				if (events[i].dayThere <= -3)
				{
					events[i].obj.SetAlpha(0);
					events.RemoveAt(i);
				}

			// Stocks advance their own day only after the day's events are applied.
			for (int i = 0; i < 4; ++i)
				actions[i].ChangeDay();

			// Take tax
            if (!firstChangeDay && firstBuy && dayNumb > 3)
			{
				// Tax is a percentage of fortune, truncated. Example: fortune 505 with Taxes 10
				// gives 50. It is computed before the Funds setter recalculates fortune.
				var tax = (int)(fortune * (parameters.Taxes / 100f));
				StopCoroutine ("AnimationTax");
				StopCoroutine ("AnimationBuy");
				StopCoroutine ("AnimationSell");
				StartCoroutine ("AnimationTax", tax);
				Funds -= tax;
            }

            // Prepare for new day
            timeDay = 0;
            // Tutorial days 1 to 3 are a quarter long. Example: a DayTime of 40 gives 10 seconds.
            if (DayNumb <= 3 && education)
                dayTime = parameters.DayTime / 4f;
            else
                dayTime = parameters.DayTime;

            --currentDayCreateEvent;
            --eventRateDay;
			if (eventRateDay == 0)
			{
				// From the 3..3 set in SetData, this gives min 2 and max 2, so events then come
				// every 2 days.
				minDayCreateEvent = Mathf.Clamp(minDayCreateEvent - 1, 1, 2);
				maxDayCreateEvent = Mathf.Clamp(maxDayCreateEvent - 1, 2, 3);
			}
			// A new event comes on the first day and once its countdown runs out; the next
			// countdown is drawn from the window.
			if (firstChangeDay || currentDayCreateEvent <= 0)
			{
				CreateEvent();
				// The upper bound is exclusive for int Random.Range, hence the +1.
				currentDayCreateEvent = Random.Range(minDayCreateEvent, maxDayCreateEvent + 1);
			}

			tickerText.pivot = UIWidget.Pivot.Left;
			tickerText.transform.position = tickerRightPos.position;
			// Started after every day change; it only ends the game if fortune crosses a
			// threshold.
			StartCoroutine(GameEnd());

            // Activate help
			firstChangeDay = false;
            // Each help is first moved to the GUI camera and then shown.
            if (education)
            { 
                if (DayNumb == 2)
                {
                     MoveHelpToGUICamera("ProfitUp");
                     MoveHelpToGUICamera("FortuneUp");
                     MoveHelpToGUICamera("Events");
                     ShowHelps(new string[] { "ProfitUp", "FortuneUp", "Events" }, true, 1, onHelpShow, onHelpClose);
                }
                if (DayNumb == 3)
                {
                     MoveHelpToGUICamera("EventFlood");
                     MoveHelpToGUICamera("Sell");
                     MoveHelpToGUICamera("OccuredFlood");
                     ShowHelps(new string[] { "EventFlood", "Sell" }, true, 1, onHelpShow, onHelpClose);
                     ShowHelps(new string[] { "OccuredFlood" }, true, 4, onHelpShow, onHelpClose);
                }
                if (DayNumb == 4)
                {
                     MoveHelpToGUICamera("Tax");
                     MoveHelpToGUICamera("WatchEvents");
                     MoveHelpToGUICamera("Increase");
                     ShowHelps(new string[] { "Tax" }, true, 0.3f, onHelpShow, onHelpClose);
                     ShowHelps(new string[] { "WatchEvents", "Increase" }, true, 3, onHelpShow, onHelpClose);
                }
                if (DayNumb == 5)
                {
                     MoveHelpToGUICamera("SkipDay");                     
                     ShowHelps(new string[] { "SkipDay" }, true, 10, onHelpShow, onHelpClose);
                }
            }

            // Resets the flag so the breaking-news sound plays at most once per day.
            breakingNewsSfxPlayedThisDay = false;
		}

		/// <summary>
		/// Picks a random event that is not already on the timeline and resets its state to two
		/// days out at the right end, small and invisible. At least one entry in parameters.events
		/// must be off the timeline, or the loop never ends. On day 1 of the tutorial, entry 5
		/// replaces the random pick.
		/// </summary>
		private void CreateEvent()
		{
			ExchangeParametersEvent eventParam = null;
			do
			{
				eventParam = parameters.events[Random.Range(0, parameters.events.Length)];
			}while(events.Contains(eventParam));
			if (dayNumb == 1 && education)
                eventParam = parameters.events[5];
            
			eventParam.dayThere = 2;
            eventParam.obj.transform.position = rightMind.transform.position;
            eventParam.obj.transform.localScale = Vector2.one / 3;
			eventParam.obj.SetAlpha(0);
			eventParam.animationPlay = false;
			events.Add(eventParam);
		}

		/// <summary>
		/// Runs each frame in Game. For each event it computes pos, its distance in days from today
		/// (dayThere minus the fraction of the day elapsed). Example: dayThere 1 at 5 of 20 seconds
		/// gives 0.75. pos drives breaking news, marker speed, icon position, scale and alpha.
		/// </summary>
		private void MindLineUpdate()
		{
			bool showArrow = false;
			foreach (var eventParam in events)
			{
				var eventInfo = localizeData.GetEventInfo(eventParam.name);
				string news = string.Empty;
				bool anyBreakingNews = false;
				var pos = eventParam.dayThere - (timeDay / dayTime);
				// From a third into the event's day, actions are tried in order each frame; the
				// first one whose ActivateEvent returns true produces the news and restarts the
				// ticker.
				if (eventParam.dayThere == 0 && timeDay >= dayTime / 3f)
				{
					foreach (var action in actions)
					{
						if(action.ActivateEvent(eventParam))
						{
                            news += TextInterface.Get(breakingNewsPrefixKey);
                            news += TextInterface.Get(eventInfo.messageKey);
							tickerText.transform.position = tickerRightPos.position;
							anyBreakingNews = true;
							break;
						}
					}
				} 

				if (pos > -0.33 && pos < 0.33)
				{
					// Inside the window of plus or minus 0.33 around today the marker speeds up as
					// the event passes. Example: pos 0.33 gives 0, pos 0 gives 270 times
					// baseMarkerSpeed, pos -0.33 gives 540 times baseMarkerSpeed. The slow speed
					// applies only if no earlier event this frame was inside the window.
					var markerSpeed = (1 - (pos + 0.33f) / 0.66f) * 1.5f * baseMarkerSpeed * 360.0f;
					sinFlow.xAxis.speed = markerSpeed;
					sinFlow.yAxis.speed = markerSpeed;
					showArrow = true;
				}
				else if (!showArrow)
				{
					var markerSpeed = 0.100f * baseMarkerSpeed * 360.0f;
                    sinFlow.xAxis.speed = markerSpeed;
                    sinFlow.yAxis.speed = markerSpeed;
				}

				if (anyBreakingNews)
				{
                    if (!breakingNewsSfxPlayedThisDay)
                    {
                        AudioSourceExtended.Play(transform.position, this.onBreakingNewsSfxKey);
                        breakingNewsSfxPlayedThisDay = true;
                    }

					news += " ";
					// Only companies with a nonzero maximum effect can be named; each event needs
					// at least one of them, or the list is empty and indexing it throws.
					var companyList = new List<int>();
					if (eventParam.maxEffectSH != 0)
						companyList.Add(0);
					if (eventParam.maxEffectOil != 0)
						companyList.Add(1);
					if (eventParam.maxEffectAuto != 0)
						companyList.Add(2);
					if (eventParam.maxEffectAir != 0)
						companyList.Add(3);
					
                    int company = companyList[Random.Range(0, companyList.Count)];
					if (company == 0)
					{
                        // A positive minimum effect reads as a rise; zero or negative reads as a
                        // fall.
                        if (eventParam.minEffectSH > 0)
                            news += string.Format(TextInterface.Get(stockIncreasedKey, new string[] { "company_name" }), TextInterface.Get(localizeData.agroNameWhoseKey));
                        else
                            news += string.Format(TextInterface.Get(stockDecreasedKey, new string[] { "company_name" }), TextInterface.Get(localizeData.agroNameWhoseKey));
					}
					if (company == 1)
					{
                        if (eventParam.minEffectOil > 0)
                            news += string.Format(TextInterface.Get(stockIncreasedKey, new string[] { "company_name" }), TextInterface.Get(localizeData.oilNameWhoseKey));
                        else
                            news += string.Format(TextInterface.Get(stockDecreasedKey, new string[] { "company_name" }), TextInterface.Get(localizeData.oilNameWhoseKey));
					}
					if (company == 2)
					{
                        if (eventParam.minEffectAuto > 0)
                            news += string.Format(TextInterface.Get(stockIncreasedKey, new string[] { "company_name" }), TextInterface.Get(localizeData.autoNameWhoseKey));
                        else
                            news += string.Format(TextInterface.Get(stockDecreasedKey, new string[] { "company_name" }), TextInterface.Get(localizeData.autoNameWhoseKey));
					}
					if (company == 3)
					{
                        if (eventParam.minEffectAir > 0)
                            news += string.Format(TextInterface.Get(stockIncreasedKey, new string[] { "company_name" }), TextInterface.Get(localizeData.airNameWhoseKey));
                        else
                            news += string.Format(TextInterface.Get(stockDecreasedKey, new string[] { "company_name" }), TextInterface.Get(localizeData.airNameWhoseKey));
					}
					tickerText.SetPlainText(news);
				}

				// The event animation starts half a second before the activation point and runs
				// once per event, guarded by animationPlay, which CreateEvent clears.
				if (eventParam.dayThere == 0 && timeDay >= dayTime / 3f - 0.5f  && !eventParam.animationPlay)
				{
					eventParam.obj.GetComponent<Animation>().Play("Event");
					foreach (var action in actions)
						action.ChangePriceAnim(eventParam);
					eventParam.animationPlay = true;
				} 

				// Displey event
				eventParam.obj.transform.position = todayMind.transform.position + Vector3.right * lenghtMindLine / 2 * pos + Vector3.right * 4;
				
				// Icons shrink with distance on both sides of today. Example: with L 20, a
				// distance of 10 to the right gives 0.65, and 4 to the left gives 2 - 1.14 = 0.86.
				if (eventParam.obj.transform.position.x - todayMind.transform.position.x > 0)
					eventParam.obj.transform.localScale = Vector3.one * (0.7f - (eventParam.obj.transform.position.x -todayMind.transform.position.x) / lenghtMindLine * 0.7f + 0.3f);
				else
					eventParam.obj.transform.localScale = Vector3.one * (2 - (0.7f - (eventParam.obj.transform.position.x -todayMind.transform.position.x) / lenghtMindLine * 0.7f + 0.3f));
				// Alpha is 1 at today and drops by 0.7 over a full line length. Example: a
				// distance of 10 with L 20 gives 0.65.
				eventParam.obj.SetAlpha(0.7f - Mathf.Abs(eventParam.obj.transform.position.x -todayMind.transform.position.x) / lenghtMindLine * 0.7f + 0.3f);
			}
		}

		/// <summary>
		/// Waits 1.5 seconds of scaled time, so a pause delays the check. Fortune of 1000 or more
		/// wins and below 100 loses; the two checks are independent.
		/// </summary>
		private System.Collections.IEnumerator GameEnd()
		{
			yield return new WaitForSeconds(1.5f);

			if (Fortune >= 1000)
			{
				State = MiniGameState.EndGame;
				onComplete();
			}

            if (Fortune < 100)
            {
				State = MiniGameState.EndGame;
                onEnd();
            }
		}

        /// <summary>
        /// Reuses or spawns the money label 3 units left of the right anchor and moves it left.
        /// Speed is 10 times the clamp of twice the remaining fraction: 20 at the start, down to a
        /// floor of 6. It fades in until within 1 unit, then fades out. It runs on unscaled time,
        /// so it keeps going during pauses.
        /// </summary>
        public System.Collections.IEnumerator AnimationSell(int value)
        {
            AudioSourceExtended.Play(transform.position, this.onBuySellSfxKey);

            if (textChangeFunds == null)
            {
                textChangeFunds = (GameObject)Instantiate(Resources.Load<GameObject>("MoneyChange"));
                textChangeFunds.transform.parent = uiRoot.transform;
                textChangeFunds.transform.localScale = Vector3.one;
            }
            textChangeFunds.transform.position = textChangePosRight.position + Vector3.left * 3;
            textChangeFunds.name = "AddFunds";
            var textChangeFundsLabel = textChangeFunds.GetComponentInChildren<UILabel>();
            textChangeFundsLabel.SetText(stockSoldKey, new string[] { "amount" }, new object[] { value });
            float distance = textChangePosRight.position.x - textChangePosLeft.position.x - 3;
            float maxDistance = distance;
            Color color = new Color(0, 0.5f, 0, 0.3f);
            textChangeFundsLabel.color = color;
            while(distance > 0)
            {
                distance = textChangeFunds.transform.position.x - textChangePosLeft.position.x;
                var speed = 10 * Mathf.Clamp(distance / maxDistance * 2, 0.6f, 3 );
                if (distance > 1)
                    color.a += Time.unscaledDeltaTime * speed / 8 * 0.7f;
                else
                    color.a -= Time.unscaledDeltaTime * 4;

                textChangeFunds.transform.position += Vector3.left * Time.unscaledDeltaTime * speed;
                textChangeFundsLabel.color = color;

                yield return null;
            }
            // After Destroy, Unity's null comparison on textChangeFunds returns true, so the next
            // animation spawns a new label.
            Destroy(textChangeFunds);
        }

		/// <summary>
		/// Starts half a unit left of the left anchor and moves right until it passes the right
		/// anchor, fading from red. The first step computes distance -0.5, clamped to the 0.6 floor
		/// for a speed of 6.
		/// </summary>
		public System.Collections.IEnumerator AnimationBuy(int value)
    {
        AudioSourceExtended.Play(transform.position, this.onBuySellSfxKey);

			if (textChangeFunds == null)
		{
			textChangeFunds = (GameObject)Instantiate(Resources.Load<GameObject>("MoneyChange"));
			textChangeFunds.transform.parent = uiRoot.transform;
			textChangeFunds.transform.localScale = Vector3.one;
		}
		textChangeFunds.transform.position = textChangePosLeft.position + Vector3.left * 0.5f;
			textChangeFunds.name = "GiveFunds";
			var textChangeFundsLabel = textChangeFunds.GetComponentInChildren<UILabel>();
			textChangeFundsLabel.SetText(stockBoughtKey, new string[] { "amount" }, new object[] { value });
		float maxDistance = textChangePosRight.position.x - textChangePosLeft.position.x;
		float distance = 0;
		Color color = Color.red;
		textChangeFundsLabel.color = color;
		while(distance < maxDistance)
		{
			distance = textChangeFunds.transform.position.x - textChangePosLeft.position.x;
			var speed = 10 * Mathf.Clamp(distance / maxDistance * 2, 0.6f, 3 );
				color.a -= Time.unscaledDeltaTime * speed / 10;
				textChangeFunds.transform.position += Vector3.right * Time.unscaledDeltaTime * speed;
				textChangeFundsLabel.color = color;

			yield return null;
		}
			Destroy(textChangeFunds);
	}

		/// <summary>
		/// Same motion as AnimationBuy but on scaled deltaTime, so it halts while timeScale is 0.
		/// </summary>
		public System.Collections.IEnumerator AnimationTax(int value)
		{
            AudioSourceExtended.Play(transform.position, this.onBuySellSfxKey);

			if (textChangeFunds == null)
			{
				textChangeFunds = (GameObject)Instantiate(Resources.Load<GameObject>("MoneyChange"));
				textChangeFunds.transform.parent = uiRoot.transform;
				textChangeFunds.transform.localScale = Vector3.one;
			}
			textChangeFunds.transform.position = textChangePosLeft.position + Vector3.left * 0.5f;
			textChangeFunds.name = "GiveFunds";
			var textChangeFundsLabel = textChangeFunds.GetComponentInChildren<UILabel>();
			textChangeFundsLabel.SetText(paidTaxKey, new string[] { "amount" }, new object[] { value });
			float maxDistance = textChangePosRight.position.x - textChangePosLeft.position.x;
			float distance = 0;
			Color color = Color.red;
			textChangeFundsLabel.color = color;
			while(distance < maxDistance)
			{
				distance = textChangeFunds.transform.position.x - textChangePosLeft.position.x;
				var speed = 10 * Mathf.Clamp(distance / maxDistance * 2, 0.6f, 3 );
				color.a -= Time.deltaTime * speed / 10;
				textChangeFunds.transform.position += Vector3.right * Time.deltaTime * speed;
				textChangeFundsLabel.color = color;

				yield return null;
			}
			Destroy(textChangeFunds);
		}

		/// <summary>
		/// During a help, only index 0 of the button kind named by the current help gets through.
		/// The Buy help closes once that stock's count reaches 2, and the Sell help once it is back
		/// to 0. Any click that gets through sets firstBuy, which turns on taxes.
		/// </summary>
		private void onButtonClickNum(int num, string name)
		{
			if (State == MiniGameState.Help)
			{
				if (!CurrentHelpIs(name) || num != 0)
					return;
			}

            firstBuy = true;

            // Buy
			if (name == "Buy")
			{
    			actions[num].Buy();
				if (State == MiniGameState.Help && actions[num].GetCount() == 2)
					CloseCurrentHelp();
            }
            // Sell
            else
			{
    			actions[num].Sell();
				if (State == MiniGameState.Help && actions[num].GetCount() == 0)
					CloseCurrentHelp();
            }
		}

		/// <summary>
		/// Exit only pauses from Game; other states ignore it.
		/// </summary>
		private void onButtonClickExit()
		{
			if (State == MiniGameState.Game)
				State = MiniGameState.Pause;
		}

		/// <summary>
		/// "Yes" means two things: in EducationQuest it starts the tutorial, replacing SetData's
		/// events with a fresh one (forced to entry 5 because the day is 1); otherwise it leaves
		/// the game.
		/// </summary>
		private void onButtonClickExitYes()
		{
			if (State == MiniGameState.EducationQuest)
			{
                education = true;
				State = MiniGameState.Game;
				dayTime = parameters.DayTime / 4f;
                if (education)
                {
                    MoveHelpToGUICamera("Funds");
                    MoveHelpToGUICamera("Fortune");
                    MoveHelpToGUICamera("Action");
                    MoveHelpToGUICamera("ForecastUp");
                    MoveHelpToGUICamera("Buy");
                    MoveHelpToGUICamera("QuantityAction");
                    MoveHelpToGUICamera("WaitEndDay");
                    ShowHelps(new string[] { "Funds", "Fortune", "Action", "ForecastUp", "Buy", "QuantityAction", "WaitEndDay" }, true, 2, onHelpShow, onHelpClose);
				}
				foreach (var eventParams in events)
					eventParams.obj.transform.position += Vector3.right * 90;
				events = new List<ExchangeParametersEvent>();
				CreateEvent();
			}
			else
				onClose();
		}

		/// <summary>
		/// "No" to the tutorial keeps the events SetData created; from Pause it resumes; otherwise
		/// it just hides the prompt.
		/// </summary>
		private void onButtonClickExitNo()
		{
			if (State == MiniGameState.EducationQuest)
			{
                education = false;
				State = MiniGameState.Game;
			}
			else
			{
				if (State == MiniGameState.Pause)
					State = MiniGameState.Game;
				else
					exitObj.SetActive(false);
			}
		}

		/// <summary>
		/// Enables the first Buy or Sell button so the player can perform the trade the help asks
		/// for.
		/// </summary>
		private void onHelpShow()
		{
			State = MiniGameState.Help;
			if(CurrentHelpIs("Buy"))
				buttonBuys[0].Active = true;
			if(CurrentHelpIs("Sell"))
				buttonSells[0].Active= true;
		}

		private void onHelpClose()
		{
			State = MiniGameState.Game;
		}

		protected override void NoYesSelect(bool yes)
		{
			base.NoYesSelect(yes);

			// Only the selected answer's button stays active.
			buttonYes.SetActive(yes);
			buttonNo.SetActive(!yes);
		}
		
		protected override void NoYesClickPause(bool yes)
		{
			if (yes)
			{
				onClose();
			}
			else
			{
				State = MiniGameState.Game;
			}
		}
		
		protected override void NoYesClickEnd(bool yes)
		{
			if (yes)
			{
				onClose();
			}
			else
			{
				exitObj.SetActive(false);
				exitActive = false;
			}
		}
		
		/// <summary>
		/// Toggles the exit prompt and keeps exitActive in step with its visibility.
		/// </summary>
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

		protected override void InitHandler()
		{
		}
		
		/// <summary>
		/// Drops the same subscriptions as Replay and destroys every action's parents objects.
		/// </summary>
		protected override void CleanupHandler()
		{
			ExchangeButton.onExchangeButtonClickNum -= onButtonClickNum;
			buttonExit.GetComponent<ExchangeButton>().onExchangeButtonClick -= onButtonClickExit;
			buttonYes.GetComponent<ExchangeButton>().onExchangeButtonClick -= onButtonClickExitYes;
			buttonNo.GetComponent<ExchangeButton>().onExchangeButtonClick -= onButtonClickExitNo;

			foreach (var act in actions)
				for (int i  = 0; i < act.parents.Length; ++i)
					Destroy(act.parents[i]);
		}
		
		/// <summary>
		/// Only InitObjs runs here; SetData starts the game separately.
		/// </summary>
		protected override void ScenePreprocessHandler()
		{
			InitObjs();
		}
		
		protected override void ScenePostprocessHandler()
		{
		}

		protected override SceneType GetSceneTypeHandler ()
		{
			return SceneType.MiniGame_BattleSpace;
		}

		protected override void SetStateHandler (GameState state, System.Action[] actions, object[] args)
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
