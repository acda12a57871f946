/*
 * Copies the serialized sliderValue into the sibling UIProgressBar every LateUpdate, in edit mode
 * too, and once on enable.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimatedSlider : MonoBehaviour
{
	private UIProgressBar mWidget;
	
	[Range(0f, 1f)]
	public float sliderValue = 1;

	private void OnEnable()
	{
		mWidget = GetComponent<UIProgressBar>();
		LateUpdate();
	}

	private void LateUpdate ()
	{
		if (mWidget != null)
		{
			mWidget.value = sliderValue;
		}
	}
}
