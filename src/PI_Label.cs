/*
 * Holds a string label that Reset fills from the GameObject's name.
 */
using UnityEngine;


public class PI_Label : MonoBehaviour {
	
	public string label;
	
	void Reset () {
		label=name;
	}
}
