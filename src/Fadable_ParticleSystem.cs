/*
 * Collects every ParticleSystem in the owner's hierarchy, including ones nested under other
 * particle systems, since the search keeps descending after a match. It stops only at a child
 * carrying its own FadableObject, whose subtree that object fades instead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class Fadable_ParticleSystem : Fadable<ParticleSystem, FadableData_ParticleSystem>
{
	protected override FadableData_ParticleSystem CreateData(ParticleSystem obj)
	{
		return new FadableData_ParticleSystem() { fobj = obj };
	}

	protected override Fadable<ParticleSystem, FadableData_ParticleSystem> CreateFadable()
	{
		return new Fadable_ParticleSystem();
	}

	protected override ParticleSystem[] GetAllBaseItems(Transform root)
	{
		if (root != _fadableObject.transform)
		{
			if (root.GetComponent<FadableObject>() != null)
				return new ParticleSystem[] {};
		}

		var list = new List<ParticleSystem>();
		ParticleSystem sys = root.GetComponent<ParticleSystem>();

		if (sys != null)
			list.Add(sys);
		
		foreach (Transform c in root)
			list.AddRange(GetAllBaseItems(c));
		
		return list.ToArray();
	}
}
