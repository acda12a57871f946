/*
 * Vector2 keyframes and a curve that blends neighbouring frames component by component with
 * Vector2.Lerp at the fraction t through the earlier frame.
 */
using UnityEngine;

#region TM_KeyFrame_Vector2
[System.Serializable]
public class TM_KeyFrame_Vector2 : TM_KeyFrame<Vector2>
{
}
#endregion


#region TM_Curve_Vector2
[System.Serializable]
public class TM_Curve_Vector2 : TM_Curve<Vector2, TM_KeyFrame_Vector2>
{
	public override Vector2 Interpolate(TM_KeyFrame_Vector2 k1, TM_KeyFrame_Vector2 k2, float t)
	{
		return Vector2.Lerp(k1.value, k2.value, t);
	}
}
#endregion
