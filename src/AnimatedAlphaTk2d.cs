/*
 * Lets an Animation clip fade a whole tk2d sprite hierarchy: alpha times alphaCoef is written to
 * every sprite on this object and its descendants. OnEnable collects the sprites and their colours
 * at that moment, and Update rewrites only the alpha channel of those stored colours, so RGB
 * changes made later are overwritten.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class AnimatedAlphaTk2d : MonoBehaviour
{
	[Range(0f, 1f)]
	public float alpha = 1.0f;
	public float alphaCoef = 1.0f;
	Color c;

	private tk2dBaseSprite _sprite;
	
	List<SpriteColor> _spritesInHierarchy;
	
	private Animation _animation;
	
	class SpriteColor
	{
		public tk2dBaseSprite s;
		public Color c;
		public SpriteColor(tk2dBaseSprite sprite)
		{
			s = sprite;
			c = sprite.color;
		}
	}
	
	/// <summary>
	/// Depth-first walk that includes t itself, so the root sprite is in the list too.
	/// </summary>
	void GetAllAnimatedAlphas(Transform t, ref List<SpriteColor> list)
	{
		tk2dBaseSprite sp = t.GetComponent<tk2dBaseSprite>();
		if (sp != null)
		{
			list.Add(new SpriteColor(sp));
		}
		foreach(Transform c in t)
		GetAllAnimatedAlphas(c, ref list);
	}
	
	void OnEnable ()
	{
		if ((_animation = gameObject.GetComponentInParent<Animation>()) == null)
			_animation = gameObject.GetComponent<Animation>();
		
		_sprite = GetComponent<tk2dBaseSprite>();
		_spritesInHierarchy = new List<SpriteColor>();
		GetAllAnimatedAlphas(transform, ref _spritesInHierarchy);
		
		c = _sprite.color;
		
		// Applies the current alpha immediately instead of waiting for the next frame.
		Update ();
	}

	void Update ()
	{
		// For example alpha 0.5 with alphaCoef 2 gives 1, and alphaCoef 0.5 gives 0.25.
		float a = alpha * alphaCoef;
		// Requires a sprite on this object, since only its alpha is compared; if it already
		// matches, children changed elsewhere are not corrected.
		if (_sprite.color.a != a)
		{
			foreach(SpriteColor sc in _spritesInHierarchy)
			{
				sc.c.a = a;
				sc.s.color = sc.c;
			}
		}
	}
}
