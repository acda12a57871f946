/*
 * String selector listing the keyPrefix of each GameManager.ScenesOrdered entry, in that order,
 * one item per scene, duplicates included.
 */
using UnityEngine;

using Game;

public class ScenePrefixSelectorAttribute : StringSelectorAttribute
{
    public ScenePrefixSelectorAttribute(string propertyName = "")
        : base(propertyName) { }
    
    public override string[] GetItems()
    {
        var scenes = GameManager.ScenesOrdered;

        var list = new System.Collections.Generic.List<string>();

        for (var i = 0; i < scenes.Length; i++)
            list.Add(scenes[i].keyPrefix);

        return list.ToArray();
    }
}
