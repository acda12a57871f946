/*
 * Logs each click received, with the clicked object as log context.
 */
using UnityEngine;

public class ClickCatcher : MonoBehaviour {
	
	void OnClick() {
		Debug.Log("Click " + gameObject, gameObject);
	}
}
