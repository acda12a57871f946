/*
 * Collects AnimatedAlphaTk2d components for a group by walking down from the owner's transform. A
 * branch stops at the first such component it meets, so one nested below another is left out. Any
 * child carrying its own FadableObject is skipped with its whole subtree, leaving that subtree to
 * that object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class Fadable_AnimatedAlphaTk2d : Fadable<AnimatedAlphaTk2d, FadableData_AnimatedAlphaTk2d>
{
	protected override FadableData_AnimatedAlphaTk2d CreateData(AnimatedAlphaTk2d obj)
	{
		return new FadableData_AnimatedAlphaTk2d() { fobj = obj };
	}

	protected override Fadable<AnimatedAlphaTk2d, FadableData_AnimatedAlphaTk2d> CreateFadable()
	{
		return new Fadable_AnimatedAlphaTk2d();
	}

	protected override AnimatedAlphaTk2d[] GetAllBaseItems(Transform root)
	{
		if (root != _fadableObject.transform)
		{
			if (root.GetComponent<FadableObject>() != null)
				return new AnimatedAlphaTk2d[] { };
		}

		AnimatedAlphaTk2d sprite = root.GetComponent<AnimatedAlphaTk2d>();
		if (sprite != null)
			return new AnimatedAlphaTk2d[] { sprite };

		var list = new List<AnimatedAlphaTk2d>();
		foreach (Transform c in root)
			list.AddRange(GetAllBaseItems(c));
		
		return list.ToArray();
	}
}
