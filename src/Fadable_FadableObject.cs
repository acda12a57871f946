/*
 * Finds the nearest FadableObject below the owner on each branch and wraps it, so nested fade
 * groups become single records of the parent. The owner itself is passed over, and the search does
 * not go below a found object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class Fadable_FadableObject : Fadable<FadableObject, FadableData_FadableObject>
{
	protected override FadableData_FadableObject CreateData(FadableObject obj)
	{
		return new FadableData_FadableObject() { fobj = obj };
	}

	protected override Fadable<FadableObject, FadableData_FadableObject> CreateFadable()
	{
		return new Fadable_FadableObject();
	}

	protected override FadableObject[] GetAllBaseItems(Transform root)
	{
		if (root != _fadableObject.transform)
		{
			FadableObject fo = root.GetComponent<FadableObject>();
			if (fo != null)
				return new FadableObject[] { fo };
		}

		var list = new List<FadableObject>();
		foreach (Transform c in root)
			list.AddRange(GetAllBaseItems(c));

		return list.ToArray();
	}
}
