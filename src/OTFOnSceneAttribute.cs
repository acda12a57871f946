/*
 * PropertyAttribute holding an optional array of names, null until assigned.
 */
using UnityEngine;

public class OTFOnSceneAttribute : PropertyAttribute
{
    public string[] otfsNames = null;
}
