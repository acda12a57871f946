/*
 * Lets an Animation clip drive a refraction material: two inspector floats are copied each frame
 * into the renderer's material while a found Animation is playing, or always when there is none.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class AnimateShader_CustomRefraction : MonoBehaviour
{
	private const string REFRACTION_INTENSITY = "_RefractionIntensity";
	private const string ALPHA_CUTOUT = "_AlphaCutout";

	private Animation _animation;
	private Renderer _rend;

	[Range(0, 1.0f)]
	public float refractionIntensity;
	[Range(0, 1.0f)]
	public float alphaCutout;
	
	private void OnEnable()
	{
		if ((_animation = gameObject.GetComponentInParent<Animation>()) == null)
			_animation = gameObject.GetComponent<Animation>();
		// Prefers a renderer on this object and otherwise takes one from its children.
		if ((_rend = gameObject.GetComponent<Renderer>()) == null)
			_rend = gameObject.GetComponentInChildren<Renderer>();
	}
	
	void Update ()
	{
		if (_animation != null && !_animation.isPlaying)
			return;
		// Writing the shared material changes every renderer that uses it.
		_rend.sharedMaterial.SetFloat(REFRACTION_INTENSITY, refractionIntensity);
		_rend.sharedMaterial.SetFloat(ALPHA_CUTOUT, alphaCutout);
	}
}
