/*
 * Fades a particle system through the alpha channel of the colour stored under ALPHA_PROP on its
 * Renderer's material.
 */
using UnityEngine;

[System.Serializable]
public class FadableData_ParticleSystem : FadableObjectData<ParticleSystem>
{
	const string ALPHA_PROP = "_TintColor";

	protected override void SetAlpha(float value)
	{
		// Renderer.material gives this renderer its own material instance; the colour is read
		// whole and written back with only alpha changed, keeping its RGB.
		Color c = fobj.GetComponent<Renderer>().material.GetColor(ALPHA_PROP);
		c.a = value;
		fobj.GetComponent<Renderer>().material.SetColor(ALPHA_PROP, c);
	}

	protected override float GetAlpha()
	{
		return fobj.GetComponent<Renderer>().material.GetColor(ALPHA_PROP).a;
	}

	protected override bool IsEqual(ParticleSystem data)
	{
		return fobj == data;
	}

	protected override void OnInit()
	{ }

	public override void UpdateAlpha()
	{
		// Writes back the alpha just read, setting the material colour again with the same value.
		SetAlpha(GetAlpha());
	}
}
