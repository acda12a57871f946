/*
 * Sprite-selector keyframes and a curve whose Interpolate ignores t and returns the earlier
 * frame's value, so sprites step instead of blending.
 */
using UnityEngine;

#region TM_KeyFrame_Sprite
[System.Serializable]
public class TM_KeyFrame_Sprite : TM_KeyFrame<TK2D_SpriteSelector>
{
}
#endregion


#region TM_Curve_Sprite
[System.Serializable]
public class TM_Curve_Sprite : TM_Curve<TK2D_SpriteSelector, TM_KeyFrame_Sprite>
{
	public override TK2D_SpriteSelector Interpolate(TM_KeyFrame_Sprite k1, TM_KeyFrame_Sprite k2, float t)
	{
		return k1.value;
	}
}
#endregion
