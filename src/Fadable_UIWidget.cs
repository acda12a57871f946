/*
 * Collects UIWidget components under the owner, taking the first one on each branch and not
 * looking below it; a child with its own FadableObject is skipped with its subtree.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class Fadable_UIWidget : Fadable<UIWidget, FadableData_UIWidget>
{
	protected override FadableData_UIWidget CreateData(UIWidget obj)
	{
		return new FadableData_UIWidget() { fobj = obj };
	}

	protected override Fadable<UIWidget, FadableData_UIWidget> CreateFadable()
	{
		return new Fadable_UIWidget();
	}

	protected override UIWidget[] GetAllBaseItems(Transform root)
	{
		// Any transform holding a UIPanel ends the search, the owner included, so an owner
		// carrying a UIPanel gets no widget records.
		if (root.GetComponent<UIPanel>() != null) 
			return new UIWidget[] { };
		
		if (root != _fadableObject.transform)
		{
			if (root.GetComponent<FadableObject>() != null)
				return new UIWidget[] {};
		}

		UIWidget widget = root.GetComponent<UIWidget>();
		if (widget != null)
			return new UIWidget[] { widget };
		
		var list = new List<UIWidget>();
		foreach (Transform c in root)
			list.AddRange(GetAllBaseItems(c));
		
		return list.ToArray();
	}
}
