/*
 * Lets an Animation clip drive colour correction: three inspector levels are written into the last
 * key of the red, green and blue curves of the ColorCorrectionCurves component on this object.
 * OnEnable caches that component and an Animation from this object or a parent, and Update skips
 * frames while that Animation exists but is not playing.
 */
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(ColorCorrectionCurves))]
public class AnimateColorCorrectionCurves : MonoBehaviour
{

	private Animation _animation;
	
	[Range(0f, 2f)]
	public float red = 1f;

	[Range(0f, 2f)]
	public float green = 1f;

	[Range(0f, 2f)]
	public float blue = 1f;

	private ColorCorrectionCurves _ccc;

	private void OnEnable ()
	{
		_ccc = GetComponent<ColorCorrectionCurves>();
		if ((_animation = gameObject.GetComponentInParent<Animation>()) == null)
			_animation = gameObject.GetComponent<Animation>();
	}

	private void UpdateValue (AnimationCurve curve, int index, float value)
	{
		// Keyframe is a struct, so the copy is edited and written back with MoveKey.
		var k = curve[index];
		k.value = value;
		curve.MoveKey(index, k);
	}
	
	private void Update ()
	{
		if (_animation != null && !_animation.isPlaying)
			return;
		
		// Curves with no keys are left alone; with one key, that key is the one changed.
		if (_ccc.redChannel.length > 0)
			UpdateValue(_ccc.redChannel, _ccc.redChannel.length - 1, red);
		if (_ccc.greenChannel.length > 0)
			UpdateValue(_ccc.greenChannel, _ccc.greenChannel.length - 1, green);
		if (_ccc.blueChannel.length > 0)
			UpdateValue(_ccc.blueChannel, _ccc.blueChannel.length - 1, blue);
		
		// Has the effect rebuild from the curves once all three channels are updated.
		_ccc.UpdateParameters();
	}
}
