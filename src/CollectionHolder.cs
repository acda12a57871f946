using UnityEngine;

/// <summary>
/// Holds the sprite collection of the current scene's inventory items and shadows. A holder in the
/// scene publishes its collection when it wakes.
/// </summary>
public class CollectionHolder : MonoBehaviour {

	public tk2dSpriteCollectionData collection;

	public static tk2dSpriteCollectionData currentSceneCollection;

	void Awake () {
		currentSceneCollection = collection;
	}
}
