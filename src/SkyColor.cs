/*
 * Tints every sky sprite by the clock: within the past interval it blends between the past
 * colours, between the end of the past interval and the start of the present one it blends across
 * a derived transition, and within the present interval it blends between the present colours.
 * Times matching no range leave the colours unchanged.
 */
using UnityEngine;

public class SkyColor : MonoBehaviour {

	public GameObject[] sky;
	private tk2dBaseSprite[] _sky;

	[System.Serializable]
	public class SkyColorOnTime
	{
		public Clock.TimeInterval interval;
		public Color skyColorOnBegin;
		public Color skyColorOnEnd;

		public SkyColorOnTime()
		{
			interval = new Clock.TimeInterval();
			skyColorOnBegin = Color.white;
			skyColorOnEnd = Color.white;
		}

		public SkyColorOnTime(Clock.TimeInterval interval, Color skyColorOnBegin, Color skyColorOnEnd)
		{
			this.interval = interval;
			this.skyColorOnBegin = skyColorOnBegin;
			this.skyColorOnEnd = skyColorOnEnd;
		}

	}

	public SkyColorOnTime onPast;

	public SkyColorOnTime onPresent;

	private SkyColorOnTime onTransition;

	private Clock _clock;

	void Awake()
	{
		_clock = Clock.instance;

		_sky = new tk2dBaseSprite[sky.Length];

		for (int i=0; i<sky.Length; i++)
		{
			_sky[i] = sky[i].GetComponent<tk2dBaseSprite>();
		}

		// The transition runs from the end of the past interval to the start of the present one,
		// so the colour changes continuously from the past's end colour to the present's begin
		// colour.
		onTransition = new SkyColorOnTime(
			new Clock.TimeInterval(onPast.interval.end, onPresent.interval.begin),
			onPast.skyColorOnEnd, 
			onPresent.skyColorOnBegin);
	}

	void SetColor(tk2dBaseSprite sprite, Color onBegin, Color onEnd, float coef)
	{
		// This is a linear blend per channel. With coef 0.5, white to black gives (0.5, 0.5, 0.5,
		// 1).
		Color color = onBegin;
				
		color.r += (onEnd.r - onBegin.r) * coef;
		color.g += (onEnd.g - onBegin.g) * coef;
		color.b += (onEnd.b - onBegin.b) * coef;
		color.a += (onEnd.a - onBegin.a) * coef;

		sprite.color = color;	
	}

	void Update()
	{
		float time = _clock.GetCurrentTime().GetSeconds();

		// Checks run in order and each match returns, so past wins over transition, and transition
		// wins over present.
		if (onPast.interval.Contain(time) || onPast.interval.OnLeft(time))
		{
			foreach(tk2dBaseSprite sprite in _sky)
			{
				SetColor(sprite, onPast.skyColorOnBegin, onPast.skyColorOnEnd, onPast.interval.GetPart(time));
			}
			return;
		}	


		if (onTransition.interval.Contain(time))
		{
			foreach(tk2dBaseSprite sprite in _sky)
			{
				SetColor(sprite, onTransition.skyColorOnBegin, onTransition.skyColorOnEnd, onTransition.interval.GetPart(time));
			}
			return;
		}

		if (onPresent.interval.Contain(time) || onPresent.interval.OnRight(time))
		{
			foreach(tk2dBaseSprite sprite in _sky)
			{
				SetColor(sprite, onPresent.skyColorOnBegin, onPresent.skyColorOnEnd, onPresent.interval.GetPart(time));
			}
		}
	}
}
