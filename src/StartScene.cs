/*
 * Draws a Start button with immediate-mode GUI every frame; the click result is ignored.
 */
using UnityEngine;

public class StartScene : MonoBehaviour {

	void OnGUI()
	{
		GUILayout.Button("Start");
	}
}
