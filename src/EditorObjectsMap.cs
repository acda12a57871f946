/*
 * Asset holding one editor-assigned animation clip reference, ho_click.
 */
using System;
using UnityEngine;

[Serializable]
public class EditorObjectsMap : ScriptableObject {
    public AnimationClip ho_click;
}
