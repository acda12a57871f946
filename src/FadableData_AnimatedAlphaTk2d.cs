/*
 * Fades an AnimatedAlphaTk2d by writing the group alpha into its alphaCoef field; OnInit and
 * UpdateAlpha do nothing, so nothing is refreshed on update.
 */
using UnityEngine;

[System.Serializable]
public class FadableData_AnimatedAlphaTk2d : FadableObjectData<AnimatedAlphaTk2d>
{
	protected override void SetAlpha(float value)
	{
		fobj.alphaCoef = value;
	}

	protected override float GetAlpha()
	{
		return fobj.alphaCoef;
	}

	protected override bool IsEqual(AnimatedAlphaTk2d data)
	{
		return fobj == data;
	}

	protected override void OnInit()
	{ }

	public override void UpdateAlpha()
	{ }
}
