/*
 * Each frame, this sets the static isGUI flag when a ray from the second camera in
 * Camera.allCameras, cast through the mouse position, hits the GUI layer.
 */
using UnityEngine;

public class GUILayerDetector : MonoBehaviour
{
    public static bool isGUI = false;

	private Ray ray;    
	private int guiLayer;

    void Start()
    {
        guiLayer = 1 << LayerMask.NameToLayer("GUI");
    }

    void Update()
    {
		//camera2 - GUICamera
		if (Camera.allCameras.Length < 2)
			return;

        ray = Camera.allCameras[1].ScreenPointToRay(Input.mousePosition);
        isGUI = Physics.Raycast(ray, Mathf.Infinity, guiLayer);
    }
}
