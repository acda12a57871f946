/*
 * Fades a tk2dTextMesh by changing only the alpha of its color, copying the Color value out,
 * editing it and assigning it back. UpdateAlpha reapplies the current alpha.
 */
using UnityEngine;

[System.Serializable]
public class FadableData_tk2dTextMesh : FadableObjectData<tk2dTextMesh>
{
	protected override void SetAlpha(float value)
	{
		Color c = fobj.color;
		c.a = value;
		fobj.color = c;
	}

	protected override float GetAlpha()
	{
		return fobj.color.a;
	}

	protected override bool IsEqual(tk2dTextMesh data)
	{
		return fobj == data;
	}

	protected override void OnInit()
	{
		
	}

	public override void UpdateAlpha()
	{
		SetAlpha(GetAlpha());
	}
}
