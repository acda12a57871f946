/*
 * Float keyframes and a curve that blends neighbouring values linearly with Mathf.Lerp, where t is
 * the fraction through the earlier frame.
 */
using UnityEngine;

#region TM_KeyFrame_Float
[System.Serializable]
public class TM_KeyFrame_Float : TM_KeyFrame<float>
{
}
#endregion


#region TM_Curve_Float
[System.Serializable]
public class TM_Curve_Float : TM_Curve<float, TM_KeyFrame_Float>
{
	public override float Interpolate(TM_KeyFrame_Float k1, TM_KeyFrame_Float k2, float t)
	{
		return Mathf.Lerp(k1.value, k2.value, t);
	}
}
#endregion
