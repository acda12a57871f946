/*
 * Models one traded sector's price from day to day and writes its numbers and arrow icons into the
 * exchange scene manager's UI. The constructor seeds a random starting price by type. Buy and Sell
 * change holdings and funds, then call BuySell, which re-clamps today's price and recomputes the
 * forecast. ChangeDay moves today into yesterday, draws a new price around the forecast and starts
 * coroutines that slide the old texts and icons out and new ones in. Update and BuySell use the
 * icons and texts those coroutines create. Update refreshes the labels each frame and shows
 * buttons only after a ChangeText coroutine clears dontShowButton.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Game
{
	public class ExchangeAction
	{
		/// <summary>
		/// Anchors for the yesterday, today and forecast columns, indexed 0..2 like icon and the
		/// pos argument of ChangeText and ChangeIcon.
		/// </summary>
		public GameObject[] parents;
		
		tk2dTextMesh priceYesterdayText;
		tk2dTextMesh priceTodayText;
		tk2dTextMesh priceForecastText;
		
		SceneManager_Exchange ex;
		
		tk2dTiledSprite[] icon;
		
		/// <summary>
		/// The slide and fade loops start at time 1 and subtract deltaTime*speed, so at 3 each
		/// animation takes about a third of a second.
		/// </summary>
		float speed = 3;
		
		/// <summary>
		/// Running mean cost of the units held; Buy updates it and Sell leaves it unchanged.
		/// </summary>
		float averagePricePurshase;
		float priceBeforYesterday;
		float priceYesterday;
		float price;
		float priceForecast;
		/// <summary>
		/// Set by ChangeDay to keep trade buttons untouched until a ChangeText coroutine finishes
		/// and clears it.
		/// </summary>
		bool dontShowButton;
		/// <summary>
		/// Limits a row to one event per day: ActivateEvent refuses while this is set, and
		/// ChangeDay clears it.
		/// </summary>
		bool eventActive;
		/// <summary>
		/// Sector index 0..3; it picks the start price range, the event effect fields, the scene UI
		/// slot and a row offset of 6 units down per type.
		/// </summary>
		int type = -1;		
		
		float flashingTime;
		
		/// <summary>
		/// Base of the clamp range [startPrice/2, startPrice*5]; integer division makes a start of
		/// 25 floor at 12.
		/// </summary>
		int startPrice;
		
		/// <summary>
		/// Net units bought minus sold today; it pushes the forecast and is reset at day change.
		/// </summary>
		int buyActionDay;
		
		int count;
		
		public ExchangeAction(int type)
		{
			this.type = type;
			
			parents = new GameObject[3];
			parents[0] = GameObject.Find("YesterdayParent");
			parents[1] = GameObject.Find("TodayParent");
			parents[2] = GameObject.Find("ForecastParent");
			ex = SceneManager.Instance<SceneManager_Exchange>();
			
			// Integer Random.Range excludes its upper bound, so type 0 starts at 20..39; any other
			// type leaves price at 0.
			switch(type)
			{
			case 0:
				price = Random.Range(20, 40);
				break;
			case 1:
				price = Random.Range(50, 120);
				break;
			case 2:
				price = Random.Range(80, 200);
				break;
			case 3:
				price = Random.Range(150, 450);
				break;
			}
			
			startPrice = (int)price;
			// With both past prices equal to today, the first forecast has no trend terms.
			priceBeforYesterday = price;
			priceYesterday = price;
			priceForecast = GetForecast();
			
			icon = new tk2dTiledSprite[3];
		}
		
		public void Update()
		{
			if(count > 0)
			{
				ex.quantity[type].text = count + "K";
			}
			else
			{
				ex.quantity[type].text = string.Empty;
			}
			
			if(count > 0)
			{
				ex.purshasePrice[type].text = "$" + GetAveragePrice();
			}
			else
			{
				ex.purshasePrice[type].text = string.Empty;
			}
			
			if(count > 0)
			{
				ex.profit[type].text = "($" + GetProfit() + ")";
			}
			else
			{
				ex.profit[type].text = string.Empty;
			}
			
			ex.Funds = ex.Funds;
			
			// Each arrow is hidden when the two rounded prices it compares are equal.
			if(GetPriceYesterday() == Mathf.RoundToInt(priceBeforYesterday))
			{
				icon[0].gameObject.SetActive(false);
			}
			else
			{
				icon[0].gameObject.SetActive(true);
			}
			
			if(GetPrice() == GetPriceYesterday())
			{
				icon[1].gameObject.SetActive(false);
			}
			else
			{
				icon[1].gameObject.SetActive(true);
			}
			
			if(GetPriceForecast() == GetPrice())
			{
				icon[2].gameObject.SetActive(false);
			}
			else
			{
				icon[2].gameObject.SetActive(true);
			}
			
			if(!dontShowButton)
			{
				ShowButtons();
			}
		}
		
		public int GetPriceYesterday()
		{
			return Mathf.RoundToInt(priceYesterday);
		}
		
		public int GetPrice()
		{
			return Mathf.RoundToInt(price);
		}
		
		public int GetPriceForecast()
		{
			return Mathf.RoundToInt(priceForecast);
		}
		
		public int GetProfit()
		{
			return Mathf.RoundToInt(price - averagePricePurshase);
		}
		
		public int GetAveragePrice()
		{
			return Mathf.RoundToInt(averagePricePurshase);
		}
		
		public float GetForecast()
		{
			// Type 0 on the first days gets a fixed rise of 5. Otherwise the forecast adds 20% of
			// yesterday's change b, 50% of today's change a, 30% of a random value between them
			// and the trade push, then clamps within MaxChangeForecastPrice percent of price. For
			// example, price 100, yesterday 90 and the day before 85 give a=10 and b=5, so
			// 100+1+5+0.3*(5..10) = 107.5..109 before the push and the clamp.
			if(type == 0 && ex.dayNumb <= 1)
			{
				return price + 5;
			}

			float a = price - priceYesterday;
			float b = priceYesterday - priceBeforYesterday;
			
			return Mathf.Clamp(price + 0.2f*b + 0.5f*a + 0.3f*Random.Range(Mathf.Min(a,b), Mathf.Max(a, b)) + price * (buyActionDay > 0 ? buyActionDay * ex.parameters.MarkUp / 500 : buyActionDay * ex.parameters.MarkDown / 500), price - price * (ex.parameters.MaxChangeForecastPrice/100) , price + price * (ex.parameters.MaxChangeForecastPrice/100));
		}
		
		public float GetFortune()
		{
			return count * GetPrice();
		}
		
		public void Buy()
		{
			// Weighted mean of the old holding and one unit at today's rounded price; holding 2 at
			// 30 and buying at 36 gives (60+36)/3 = 32.
			averagePricePurshase = (count * averagePricePurshase + GetPrice())/(count + 1);
			
			count += 1;
			
			// Stops the running trade or tax animation by name so that only the latest trade
			// animates.
			ex.StopCoroutine("AnimationTax");
			ex.StopCoroutine("AnimationBuy");
			ex.StopCoroutine("AnimationSell");
			
			ex.StartCoroutine("AnimationBuy", this.GetPrice());
			
			// There is no funds check here; ShowButtons keeps Buy inactive when today's price
			// exceeds funds.
			ex.Funds -= GetPrice();
			
			buyActionDay += 1;
			
			BuySell();
		}
		
		public void Sell()
		{
			count -= 1;
			             
			ex.Funds += GetPrice();
				
			buyActionDay -= 1;
			
			BuySell();
			
			ex.StopCoroutine("AnimationTax");
			ex.StopCoroutine("AnimationBuy");
			ex.StopCoroutine("AnimationSell");
			
			ex.StartCoroutine("AnimationSell", this.GetPrice());
		}
		
		public int GetCount()
		{
			return count;
		}
		
		/// <summary>
		/// Re-clamps today's price after a trade or event, then recomputes the forecast from it and
		/// swaps today's or the forecast's arrow icon when its name no longer matches its direction.
		/// </summary>
		void BuySell()
		{
			// Trades do not move the price themselves; this clamp matters after ActivateEvent
			// changes it, and the recomputed forecast picks up buyActionDay at once.
			price = Mathf.Clamp(price, startPrice / 2, startPrice*5);
			priceTodayText.text = "$" + GetPrice();
			
			priceForecast = GetForecast();
			priceForecast = Mathf.Clamp(priceForecast, startPrice / 2, startPrice*5);
			priceForecastText.text = "$" + GetPriceForecast();

			if(icon[1].name != ((price - priceYesterday > 0)?"Up":"Down"))
			{
				GameObject g;
				if(GetPrice() - GetPriceYesterday() > 0)
				{
					g = MonoBehaviour.Instantiate(Resources.Load<GameObject>("IconUp")) as GameObject;	
				}
				else
				{
					g = MonoBehaviour.Instantiate(Resources.Load<GameObject>("IconDown")) as GameObject;
				}
				g.transform.position = icon[1].transform.position;
				g.name = GetPrice() - GetPriceYesterday() > 0 ? "Up" : "Down";
				
				// The replacement takes the old icon's place, and the old sprite is destroyed so
				// the array keeps pointing at the live one.
				MonoBehaviour.Destroy(icon[1].gameObject);
				icon[1] = g.GetComponent<tk2dTiledSprite>();
			}
			
			if(icon[2].name != ((priceForecast - price > 0)?"Up":"Down"))
			{
				GameObject g;
				if(GetPriceForecast() - GetPrice() > 0)
				{
					g = MonoBehaviour.Instantiate(Resources.Load<GameObject>("IconUp")) as GameObject;	
				}
				else
				{
					g = MonoBehaviour.Instantiate(Resources.Load<GameObject>("IconDown")) as GameObject;
				}
				g.transform.position = icon[2].transform.position;
				g.name = GetPriceForecast() - GetPrice() > 0 ? "Up" : "Down";
		
				MonoBehaviour.Destroy(icon[2].gameObject);
				icon[2] = g.GetComponent<tk2dTiledSprite>();
			}
		}
		
		public void Destroy()
		{
			for(int i = 0; i < icon.Length; i++)
			{
				MonoBehaviour.Destroy(icon[i].gameObject);
			}
			
			// The texts stay null until a ChangeText coroutine has finished, hence these checks.
			if(priceForecastText != null) MonoBehaviour.Destroy(priceForecastText.gameObject);
			if(priceTodayText != null) MonoBehaviour.Destroy(priceTodayText.gameObject);
			if(priceYesterdayText != null) MonoBehaviour.Destroy(priceYesterdayText.gameObject);
		}
		
		public void ChangeDay()
		{
			// The outgoing day's arrow uses today's move before the prices shift.
			ex.StartCoroutine(ChangeIcon(0, price - priceYesterday > 0f));
			
			if(type == 0  && ex.dayNumb <= 1)
			{
				// For type 0 on the first days, price and forecast stay as they are and each
				// history value is set one above its successor, so today's arrow points down.
				priceBeforYesterday = priceYesterday+1;
				priceYesterday = price+1;
			}
			else
			{
				priceBeforYesterday = priceYesterday;
				priceYesterday = price;
			
				// The new price is the forecast within ±DispersionPriceForPrognos percent, so 110
				// with 5 gives 104.5..115.5 before the clamp.
				price = priceForecast+priceForecast*Random.Range(-(ex.parameters.DispersionPriceForPrognos/100), ex.parameters.DispersionPriceForPrognos/100);
				price = Mathf.Clamp(price, startPrice / 2, startPrice*5);
			
				// buyActionDay still holds yesterday's net trades here, so they also shape the new
				// forecast before the reset below.
				priceForecast = GetForecast();
				priceForecast = Mathf.Clamp(priceForecast, startPrice / 2, startPrice*5);
			}
			buyActionDay = 0;
			
			ex.StartCoroutine(ChangeIcon(1, price - priceYesterday > 0f));
			ex.StartCoroutine(ChangeIcon(2, priceForecast - price > 0f));
			
			// Each ChangeText clears dontShowButton when it ends, so buttons return after the
			// first of the three finishes.
			ex.StartCoroutine(ChangeText(GetPriceYesterday(), 0));
			ex.StartCoroutine(ChangeText(GetPrice(), 1));
			ex.StartCoroutine(ChangeText(GetPriceForecast(), 2));
			
			ex.buttonSells[type].Active = false;
			ex.buttonBuys[type].Active = false;
			
			ex.tickerText.text = string.Empty;
			
			eventActive = false;
			dontShowButton = true;
		}

		public bool ActivateEvent(ExchangeParametersEvent ev)
		{
			if(eventActive)
				return false;
			
			// Adds a random percent from the event's range for this sector, then BuySell clamps
			// the price and refreshes the forecast.
			price += price * GetPercentEvent(ev);
			
			eventActive = true;
			
			BuySell();
			
			return true;
		}
		
		public void ChangePriceAnim(ExchangeParametersEvent ev)
		{
			// Draws its own random percent, separate from the one ActivateEvent applies, and only
			// flashes (green for up, red for down) when that percent would change the rounded
			// price.
			float p = GetPercentEvent(ev);
			
			if(GetPrice() != (Mathf.RoundToInt(price + price * p)) && p != 0)
			{
				ex.StartCoroutine(FlashingText(p > 0));
			}
		}
		
		private float GetPercentEvent(ExchangeParametersEvent ev)
		{
			// Effect bounds are percents, so a range of -10..-5 becomes -0.10..-0.05; a null event
			// or unknown type gives 0.
			if(ev == null)
				return 0;
			
			switch(type)
			{
			case 0:
				return Random.Range(ev.minEffectSH, ev.maxEffectSH) / 100;
			case 1:
				return Random.Range(ev.minEffectOil, ev.maxEffectOil) / 100;
			case 2:
				return Random.Range(ev.minEffectAuto, ev.maxEffectAuto) / 100;
			case 3:
				return Random.Range(ev.minEffectAir, ev.maxEffectAir) / 100;
			default:
				return 0;
			}
		}
		
		void ShowButtons()
		{
			// While ex.education is set and the day number is at most 3, both buttons stay off.
			if(ex.dayNumb <= 3 && ex.education)
			{
				ex.buttonSells[type].Active = false;
				ex.buttonBuys[type].Active = false;
			}
			else
			{
				ex.buttonSells[type].Active = count > 0;
				ex.buttonBuys[type].Active = GetPrice() <= ex.Funds;
			}
		}
		
		IEnumerator<WaitForSeconds> FlashingText(bool up)
		{
			float numb = 2;
			int maxNumb = 3;
			
			// Three pulses run; each one counts flashingTime down from 1 by 0.15 every 0.05 s (7
			// steps), with brightness following 1-|t-0.5|*2 and peaking at 0.5, and the color then
			// returns to dark grey.
			numb = maxNumb - 1;
			
			while(numb >= 0)
			{
				flashingTime = 1;
				while(flashingTime >= 0)
				{
					float delta = 0.05f;
					
					Color c = priceTodayText.color;
					
					c.b = (1-Mathf.Abs(flashingTime - 0.5f) * 2)*(up?0 : 0.2f);
					c.r = (1-Mathf.Abs(flashingTime - 0.5f) * 2)*(up?0.4f : 0.796078431f);
					c.g = (1-Mathf.Abs(flashingTime - 0.5f) * 2)*(up?0.796078431f : 0.2f);
					
					priceTodayText.color = c;
					flashingTime -= delta*maxNumb;
					yield return new WaitForSeconds(delta);
				}
				numb--;
			}
			priceTodayText.color = new Color( 0.2f, 0.2f, 0.2f);
		}
		
		IEnumerator<WaitForSeconds> ChangeText(int value, int pos)
		{
			tk2dTextMesh text;
			
			if(pos == 0)
			{
				text = priceYesterdayText;
			}
			else if(pos == 1)
			{
				text = priceTodayText;
			}
			else
			{
				text = priceForecastText;
			}
			
			// The new text inherits the old one's color, whose alpha has faded to about 0, or dark
			// grey at alpha 0 when there was no old text.
			Color c = new Color(0.2f, 0.2f, 0.2f, 0);
			float time = 1f;
			if(text != null)
			{
				c = text.color;
				while(time > 0f)
				{
					float delta = Time.deltaTime * speed;
					text.gameObject.transform.position += Vector3.left * delta;
					c.a -= delta;
					text.color = c;
					time -= delta;
					yield return new WaitForSeconds(Time.deltaTime);
				}
				MonoBehaviour.Destroy(text.gameObject);
			}
			
			GameObject g = MonoBehaviour.Instantiate(Resources.Load<GameObject>("TextPrice")) as GameObject;
			text = g.GetComponent<tk2dTextMesh>();
			text.text = "$" + value.ToString();
			// The text starts one unit right of its slot, the one-unit slide brings it back, and
			// the line after the loop snaps away any overshoot.
			text.gameObject.transform.position = parents[pos].transform.position + Vector3.right + Vector3.down * type * 6;
			time = 1f;
			while(time > 0f)
			{
				float delta = Time.deltaTime * speed;
				text.gameObject.transform.position += Vector3.left * delta;
				time -= delta;
				c.a += delta;
				text.color = c;
				yield return new WaitForSeconds(Time.deltaTime);
			}
			text.gameObject.transform.position = parents[pos].transform.position + Vector3.down * type * 6;
			
			if(pos == 0)
			{
				priceYesterdayText = text;
			}
			else if(pos == 1)
			{
				priceTodayText = text;
			}
			else
			{
				priceForecastText = text;
			}
			
			dontShowButton = false;
		}
		
		IEnumerator<WaitForSeconds> ChangeIcon(int pos, bool value)
		{
			Color c = Color.white;
			float time = 1f;
			
			if(icon[pos] != null)
			{
				c = icon[pos].color;
				while(time > 0f)
				{
					float delta = Time.deltaTime * speed;
					icon[pos].gameObject.transform.position += Vector3.left * delta;
					c.a -= delta;
					icon[pos].color = c;
					time -= delta;
					yield return new WaitForSeconds(Time.deltaTime);
				}
				MonoBehaviour.Destroy(icon[pos].gameObject);
			}
			
			if(value)
			{
				icon[pos] = (MonoBehaviour.Instantiate(Resources.Load<GameObject>("IconUp")) as GameObject).GetComponent<tk2dTiledSprite>();
			}
			else
			{
				icon[pos] = (MonoBehaviour.Instantiate(Resources.Load<GameObject>("IconDown")) as GameObject).GetComponent<tk2dTiledSprite>();
			}
			
			icon[pos].gameObject.transform.position = parents[pos].transform.position + Vector3.right + Vector3.down * type * 6 + Vector3.down * 1.3f+ Vector3.left * 1.5f;
			
			// BuySell compares this name with the current direction to decide whether the icon
			// must be swapped.
			icon[pos].name = value?"Up":"Down";
			
			time = 1f;
			c = new Color(1f, 1f, 1f, 0f);
			while(time > 0f)
			{
				float delta = Time.deltaTime * speed;
				icon[pos].gameObject.transform.position += Vector3.left * delta;
				time -= delta;
				c.a += delta;
				icon[pos].color = c;
				yield return new WaitForSeconds(Time.deltaTime);
			}
		}
	}
}
