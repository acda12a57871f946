/*
 * Pushes one anchor to every tiled sprite under this object, child sprites included, and pushes it
 * again whenever the anchor field changes, in edit mode as well as play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AssignPivotTk2d : MonoBehaviour
{
	private tk2dTiledSprite[]		_sprites;
	
	private tk2dBaseSprite.Anchor	_prevAnchor;
	
	public tk2dBaseSprite.Anchor 	anchor;
	
	private void	Apply()
	{
		if (_sprites == null || _sprites.Length == 0)
			return;
		
		foreach(var sprite in _sprites)
		{
			sprite.anchor = anchor;
		}
		
		_prevAnchor = anchor;
	}
	
	private void	Start()
	{
		_sprites = GetComponentsInChildren<tk2dTiledSprite>(true);
		// Seeds the previous value one step away, wrapping modulo 9 (anchor 8 gives 0), so it
		// always differs from anchor before the first Apply.
		_prevAnchor = (tk2dBaseSprite.Anchor)(((int)anchor + 1) % 9);
		
		Apply();
	}
	
	// Update is called once per frame
	void Update()
	{
		if (anchor != _prevAnchor)
			Apply();
	
	}
}
