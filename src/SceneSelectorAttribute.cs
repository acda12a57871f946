/*
 * PropertyAttribute holding an optional array of scene names, null until set.
 */
using UnityEngine;

public class SceneSelectorAttribute : PropertyAttribute
{
    public string[] sceneNames = null;
}
