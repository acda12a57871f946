/*
 * An empty marker attribute; being a PropertyAttribute lets Unity match custom property drawers to
 * it.
 */
using UnityEngine;

public class TM_IntervalIndexAttribute : PropertyAttribute {
	
}
