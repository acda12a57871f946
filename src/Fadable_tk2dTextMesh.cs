/*
 * Collects every tk2dTextMesh under the owner, including the owner's own and any nested below
 * another text mesh, since the walk continues after a match. Only a child holding its own
 * FadableObject ends a branch, leaving that subtree to that object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class Fadable_tk2dTextMesh : Fadable<tk2dTextMesh, FadableData_tk2dTextMesh>
{
	protected override FadableData_tk2dTextMesh CreateData(tk2dTextMesh obj)
	{
		return new FadableData_tk2dTextMesh() { fobj = obj };
	}

	protected override Fadable<tk2dTextMesh, FadableData_tk2dTextMesh> CreateFadable()
	{
		return new Fadable_tk2dTextMesh();
	}

	protected override tk2dTextMesh[] GetAllBaseItems(Transform root)
	{
		if (root != _fadableObject.transform)
		{
			if (root.GetComponent<FadableObject>() != null)
				return new tk2dTextMesh[] {};
		}

		var list = new List<tk2dTextMesh>();
		tk2dTextMesh t = root.GetComponent<tk2dTextMesh>();
		
		if (t != null)
			list.Add(t);
		
		foreach (Transform c in root)
			list.AddRange(GetAllBaseItems(c));
		
		return list.ToArray();
	}
}
