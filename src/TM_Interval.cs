/*
 * A named phase of the timer and how long it lasts in timer time.
 */
using UnityEngine;

[System.Serializable]
public class TM_Interval {
	public string name;

	public float duration;

	public TM_Interval( string name, float duration)
	{
		this.name = name;
		this.duration = duration;
	}
}
