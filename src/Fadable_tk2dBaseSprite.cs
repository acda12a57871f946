/*
 * Collects every tk2dBaseSprite in the owner's hierarchy, continuing below each match, and skips
 * any child subtree that carries its own FadableObject.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class Fadable_tk2dBaseSprite : Fadable<tk2dBaseSprite, FadableData_tk2dBaseSprite>
{
	protected override FadableData_tk2dBaseSprite CreateData(tk2dBaseSprite obj)
	{
		return new FadableData_tk2dBaseSprite() { fobj = obj };
	}

	protected override Fadable<tk2dBaseSprite, FadableData_tk2dBaseSprite> CreateFadable()
	{
		return new Fadable_tk2dBaseSprite();
	}

	protected override tk2dBaseSprite[] GetAllBaseItems(Transform root)
	{
		// A transform with an AnimatedAlphaTk2d is cut off with its whole subtree, the owner
		// included, so those sprites are not faded by both this group and the AnimatedAlphaTk2d
		// group.
		if (root.GetComponent<AnimatedAlphaTk2d>() != null)
			return new tk2dBaseSprite[] {};

		if (root != _fadableObject.transform)
		{
			if (root.GetComponent<FadableObject>() != null)
				return new tk2dBaseSprite[] {};
		}

		var list = new List<tk2dBaseSprite>();
		tk2dBaseSprite sprite = root.GetComponent<tk2dBaseSprite>();

		if (sprite != null)
			list.Add(sprite);
		
		foreach (Transform c in root)
			list.AddRange(GetAllBaseItems(c));
		
		return list.ToArray();
	}
}
