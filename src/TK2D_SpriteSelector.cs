using System;

/// <summary>
/// A sprite picked in the inspector: its collection and its name in that collection.
/// </summary>
[Serializable]
public class TK2D_SpriteSelector
{
	public tk2dSpriteCollectionData collection;
	public string spriteName;
}
