/*
 * Base for one fade record: it wraps a component with its starting alpha, alphaCoef, and maps the
 * group alpha onto the component through the subclass's GetAlpha and SetAlpha.
 */
using UnityEngine;

[System.Serializable]
public abstract class FadableObjectData<T> where T : Component
{
	public T fobj;
	public float alphaCoef;

	protected FadableObjectData() { }

	protected abstract void OnInit();
	protected abstract bool IsEqual(T data);
	protected abstract void SetAlpha(float value);
	protected abstract float GetAlpha();
	public abstract void UpdateAlpha();

	public float alpha
	{
		get { return Mathf.Clamp01(GetAlpha() / alphaCoef); }
		set { SetAlpha(Mathf.Clamp01(value * alphaCoef)); }
	} 

	public virtual void Init()
	{
		OnInit();

		// E.g. a start alpha of 0.6 gives alphaCoef 0.6, so a group alpha of 0.5 writes 0.3.
		alphaCoef = Mathf.Clamp01(GetAlpha());

		// A component that starts fully transparent gets 1, which also keeps the getter from
		// dividing by zero.
		if (alphaCoef == 0f)
			alphaCoef = 1f;
	}
}
