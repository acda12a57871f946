/*
 * Keeps this camera matched to the main camera. On Start and on every OnMainCameraChanged event,
 * it copies the position, rotation, world scale and orthographic size of whichever camera was
 * Camera.main at Start.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class FocusCamera : MonoBehaviour
{
	private Camera _thisCam;
	private Camera _mainCam;
	
	private void OnMainCameraChanged()
	{
		_thisCam.transform.position = _mainCam.transform.position;
		_thisCam.transform.rotation = _mainCam.transform.rotation;
		_thisCam.transform.localScale = _mainCam.transform.lossyScale;

		_thisCam.orthographicSize = _mainCam.orthographicSize;
	}

	void Start()
	{
		_thisCam = GetComponent<Camera>();
		_mainCam = Camera.main;
		OnMainCameraChanged();
		Messenger.AddListener(GameEvent.OnMainCameraChanged.ToString(), OnMainCameraChanged);
	}

	void OnDestroy()
	{
		if (Messenger.ContainsHandler(GameEvent.OnMainCameraChanged.ToString(), OnMainCameraChanged))
		{
			Messenger.RemoveListener(GameEvent.OnMainCameraChanged.ToString(), OnMainCameraChanged);
		}
	}
}
