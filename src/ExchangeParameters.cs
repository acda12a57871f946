/*
 * Holds the tuning values and localization-key data for the exchange minigame. ExchangeParameters
 * and ExchangeParametersEvent are plain field holders that the trading code reads, for example the
 * markup, markdown, dispersion, forecast limit and per-sector event effect ranges. XmlIgnore marks
 * the fields that XML serialization skips. ExchangeLocalizeInfo builds sector-name keys and a
 * fixed table of events. ExchangeEventLocalizeInfo turns an event id into a name key and a
 * randomly chosen message key.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
public class ExchangeParameters
{
	public float DayTime = 15f;
	public float TimeLockButtonBuy = 3f;
	/// <summary>
	/// ExchangeAction divides MarkUp (for net buys today) or MarkDown (for net sells) by 500,
	/// multiplies by the net count and scales the price by the result when forecasting; 2 net buys
	/// with MarkUp 10 add price*0.04.
	/// </summary>
	public float MarkUp = 10;
	public float MarkDown = 15;
	public float Rmin = -20f;
	public float Rmax = 20f;
	public float MaxMarkDownDay = 2;
	/// <summary>
	/// Percent spread used at day change: the new price is the forecast times a random factor,
	/// within ±5% at this default.
	/// </summary>
	public float DispersionPriceForPrognos = 5f;
	/// <summary>
	/// Percent limit on how far a forecast may move from today's price; at its default of 0 the
	/// clamp in GetForecast pins the forecast to today's price.
	/// </summary>
	public float MaxChangeForecastPrice;
	public int ChangeEventRate = 5;
	public float Taxes = 10;
	public float MarkDownLose = 2f;
	public float MarkUpWin = 5f;
	public ExchangeParametersEvent[] events;
}

[Serializable]
public class ExchangeLocalizeInfo
{
	public string agroName = "Exchange_AgroName";
	public string oilName = "Exchange_OilName";
	public string autoName = "Exchange_AutoName";
	public string airName = "Exchange_AirName";
	public ExchangeEventLocalizeInfo[] eventNames;
	
	public ExchangeLocalizeInfo()
	{
		agroName = "Exchange_AgroName";
		oilName = "Exchange_OilName";
		autoName = "Exchange_AutoName";
		airName = "Exchange_AirName";
		
		// Each entry pairs an event id with the number of message variants it has; messageKey
		// picks one of 1..count.
		eventNames = new ExchangeEventLocalizeInfo[]
		{
			new ExchangeEventLocalizeInfo("PlaneCrash", 2),
			new ExchangeEventLocalizeInfo("MessOil",3),	
			new ExchangeEventLocalizeInfo("OpenNewBranchLine",3),
			new ExchangeEventLocalizeInfo("NewOilDeposit", 3), 
			new ExchangeEventLocalizeInfo("Drought", 2),
			new ExchangeEventLocalizeInfo("Flood", 2),
			new ExchangeEventLocalizeInfo("SubsidiesFarmers",2),
			new ExchangeEventLocalizeInfo("LimitEmiss", 2),
			new ExchangeEventLocalizeInfo("NewModelPlane", 2),
			new ExchangeEventLocalizeInfo("BumperCrop", 2),
			new ExchangeEventLocalizeInfo("OilCrash", 2),
			new ExchangeEventLocalizeInfo("MessAir", 2),
			new ExchangeEventLocalizeInfo("Eruption", 2)
		};
	}
	
	/// <summary>
	/// Each ...WhoseKey property appends "_Whose" to its name key, so "Exchange_OilName" gives
	/// "Exchange_OilName_Whose".
	/// </summary>
	public string agroNameWhoseKey
	{
		get
		{
			return string.Format("{0}_Whose", agroName);
		}
	}
	
	public string oilNameWhoseKey
	{
		get
		{
			return string.Format("{0}_Whose", oilName);
		}
	}
	
	public string autoNameWhoseKey
	{
		get
		{
			return string.Format("{0}_Whose", autoName);
		}
	}
	
	public string airNameWhoseKey
	{
		get
		{
			return string.Format("{0}_Whose", airName);
		}
	}
	
	/// <summary>
	/// Linear search by exact, case-sensitive id; returns null when nothing matches.
	/// </summary>
	public ExchangeEventLocalizeInfo GetEventInfo(string id)
	{
		for(int i = 0; i < eventNames.Length; i++)
		{
			if(eventNames[i].id.Equals(id))
			{
				return eventNames[i];
			}
		}
		return null;
	}
}

[Serializable]
public class ExchangeEventLocalizeInfo
{
	public string id = string.Empty;
	public int messageCount = 0;
	
	public ExchangeEventLocalizeInfo(string key, int messageCount)
	{
		id = key;
		this.messageCount = messageCount;
	}
	
	public string nameKey
	{
		get
		{
			// For id "Flood" this gives "Exchange_eventFlood".
			return string.Format("Exchange_event{0}", id);
		}
	}
	
	public string messageKey
	{
		get
		{
			// No variants gives an empty key. Otherwise each read draws anew, because integer
			// Random.Range excludes its upper bound: a count of 2 yields "_msg1" or "_msg2".
			if(messageCount <= 0)
				return string.Empty;
			return string.Format("{0}_msg{1}", nameKey, UnityEngine.Random.Range(1, messageCount + 1));
		}
	}
}

public class ExchangeParametersEvent
{
	public string name;
	/// <summary>
	/// The scene object and the runtime fields below are left out of XML serialization.
	/// </summary>
	[XmlIgnore]
	public GameObject obj;
	public float minEffectOil;
	public float maxEffectOil;
	public float minEffectAir;
	public float maxEffectAir;
	public float minEffectSH;
	public float maxEffectSH;
	public float minEffectAuto;
	public float maxEffectAuto;
	public float koef;
	[XmlIgnore]
	public int dayThere;
	[XmlIgnore]
	public bool animationPlay;
}
