/*
 * Adds no members; it only marks objects through its own type.
 */
using UnityEngine;

public class PI_NotDestroyMark : PI_Label {
		
}
