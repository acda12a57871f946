/*
 * Fades a UIPanel through its alpha property; UpdateAlpha assigns the panel's alpha to itself, so
 * the setter runs again with an unchanged value.
 */
using UnityEngine;

[System.Serializable]
public class FadableData_UIPanel : FadableObjectData<UIPanel>
{
	protected override void SetAlpha(float value)
	{
		fobj.alpha = value;
	}

	protected override float GetAlpha()
	{
		return fobj.alpha;
	}

	protected override bool IsEqual(UIPanel data)
	{
		return fobj == data;
	}

	protected override void OnInit()
	{ }

	public override void UpdateAlpha()
	{
		fobj.alpha = fobj.alpha;
	}
}
