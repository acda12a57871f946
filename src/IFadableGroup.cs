using UnityEngine;

/// <summary>
/// One kind of fadable items under a FadableObject (widgets, panels, sprites, text meshes,
/// particles, nested FadableObjects), faded together by alpha.
/// </summary>
public interface IFadableGroup
{
	float alpha { get; set; }

	int Count { get; }

	void Init(FadableObject fadableObject);

	bool HasData();

	void AddData(GameObject go);

	void RemoveData(GameObject go);

	void UpdateAlpha();
}
