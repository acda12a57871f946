/*
 * Collects UIPanel components under the owner, skipping any child subtree that carries its own
 * FadableObject.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class Fadable_UIPanel : Fadable<UIPanel, FadableData_UIPanel>
{
	protected override FadableData_UIPanel CreateData(UIPanel obj)
	{
		return new FadableData_UIPanel() { fobj = obj };
	}

	protected override Fadable<UIPanel, FadableData_UIPanel> CreateFadable()
	{
		return new Fadable_UIPanel();
	}

	protected override UIPanel[] GetAllBaseItems(Transform root)
	{
		if (root != _fadableObject.transform)
		{
			if (root.GetComponent<FadableObject>() != null)
				return new UIPanel[] {};
		}

		UIPanel panel = root.GetComponent<UIPanel>();
		// The search does not look below a found panel, so only the outermost panel on each branch
		// gets a record.
		if (panel != null)
			return new UIPanel[] { panel };
		
		var list = new List<UIPanel>();
		foreach (Transform c in root)
			list.AddRange(GetAllBaseItems(c));
		
		return list.ToArray();
	}
}
