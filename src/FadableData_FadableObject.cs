/*
 * Treats a nested FadableObject as one fade target, reading and writing its AlphaSelf and passing
 * Init and UpdateAlpha down so its own groups run as well.
 */
using UnityEngine;

[System.Serializable]
public class FadableData_FadableObject : FadableObjectData<FadableObject>
{
	protected override void SetAlpha(float value)
	{
		fobj.AlphaSelf = value;
	}

	protected override float GetAlpha()
	{
		return fobj.AlphaSelf;
	}

	protected override bool IsEqual(FadableObject data)
	{
		return fobj == data;
	}

	protected override void OnInit()
	{
		fobj.Init();
	}

	public override void UpdateAlpha()
	{
		fobj.UpdateAlpha();
	}
}
