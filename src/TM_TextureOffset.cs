/*
 * Scrolls a tk2d tiled sprite as an endless parallax layer. The track's value is a velocity, and
 * Update moves the object by it, scaled by gameplay speed, then wraps the position into a
 * rectangle. When the velocity changes, RecalcRect rebuilds that rectangle from the start position
 * and mesh size, shifted for the sprite's anchor. It also triples the sprite's dimensions along
 * each moving axis.
 */
using UnityEngine;

public class TM_TextureOffset : TM_Track<Vector2, TM_KeyFrame_Vector2, TM_Curve_Vector2, TM_CurvePack_Vector2> {

	private Rect _parallaxRect;
	private Vector2 _pos, _size, _dim;
	private tk2dTiledSprite _sprite;

	private Vector2 _velocity = Vector2.zero;
	private Vector2 _prevVelocity = Vector2.zero;

	public override bool interpolateKeyframes {
		get {
			return true;
		}
	}

	void RecalcRect() {
		_parallaxRect.Set(_pos.x, _pos.y, _size.x, _size.y);
		
		Vector2 offsetSprite = Vector2.zero; 
		if(_sprite.anchor == tk2dBaseSprite.Anchor.UpperLeft || _sprite.anchor == tk2dBaseSprite.Anchor.MiddleLeft || _sprite.anchor == tk2dBaseSprite.Anchor.LowerLeft) {
			// Left anchors shift the range one width left while moving: with pos.x 0 and size 10,
			// the x range becomes -10 to 0.
			offsetSprite.x = _velocity.x != 0 ? -_size.x : 0;
		}
		if(_sprite.anchor == tk2dBaseSprite.Anchor.UpperRight || _sprite.anchor == tk2dBaseSprite.Anchor.MiddleRight || _sprite.anchor == tk2dBaseSprite.Anchor.LowerRight) {
			// Right anchors first move the rect one width left, then the offset moves it back:
			// with pos.x 0 and size 10, the range is 0 to 10.
			offsetSprite.x = _velocity.x != 0 ? _size.x : 0;
			
			_parallaxRect.x -= _size.x;
		}
		if(_sprite.anchor == tk2dBaseSprite.Anchor.UpperCenter || _sprite.anchor == tk2dBaseSprite.Anchor.MiddleCenter || _sprite.anchor == tk2dBaseSprite.Anchor.LowerCenter) {
			_parallaxRect.x -= _size.x*0.5f;
		}

		if(_sprite.anchor == tk2dBaseSprite.Anchor.UpperLeft || _sprite.anchor == tk2dBaseSprite.Anchor.UpperCenter || _sprite.anchor == tk2dBaseSprite.Anchor.UpperRight) {
			offsetSprite.y = _velocity.y != 0 ? _size.y : 0;
		}
		if(_sprite.anchor == tk2dBaseSprite.Anchor.LowerLeft || _sprite.anchor == tk2dBaseSprite.Anchor.LowerCenter || _sprite.anchor == tk2dBaseSprite.Anchor.LowerRight) {
			offsetSprite.y = _velocity.y != 0 ? -_size.y : 0;
			
			_parallaxRect.y -= _size.y;
		}
		if(_sprite.anchor == tk2dBaseSprite.Anchor.MiddleLeft || _sprite.anchor == tk2dBaseSprite.Anchor.MiddleCenter || _sprite.anchor == tk2dBaseSprite.Anchor.MiddleRight) {
			_parallaxRect.y -= _size.y*0.5f;
		}
		// Shifting the wrap range by the offset keeps the tripled sprite centred on its start.
		_parallaxRect.x += offsetSprite.x;
		_parallaxRect.y += offsetSprite.y;

		// Dimensions start again from the Awake values, so an axis that stops moving returns to
		// its original size.
		_sprite.dimensions = new Vector2(_dim.x*(_velocity.x != 0 ? 3 : 1), _dim.y*(_velocity.y != 0 ? 3 : 1));
	}
	
	void Awake() {
		base.Awake();
		if(tk_sprite) {
			_sprite = tk_sprite as tk2dTiledSprite;
			// Size comes from the mesh bounds at Awake, before any tripling.
			Bounds bounds = GetComponent<MeshFilter>().mesh.bounds;
			_pos.Set(transform.localPosition.x, transform.localPosition.y);
			_size.Set(bounds.size.x, bounds.size.y);
			_dim = _sprite.dimensions;
			_parallaxRect = new Rect();
			RecalcRect();
		}
	}

	void Update() {
		transform.localPosition = transform.localPosition + (Vector3)_velocity*Time.deltaTime*TM_Timer.self.gameplaySpeed;
		// Each axis is wrapped into the rect built by RecalcRect, with z left unchanged.
		float x = MathUtils.Wrap(transform.localPosition.x, _parallaxRect.xMin, _parallaxRect.xMax);
		float y = MathUtils.Wrap(transform.localPosition.y, _parallaxRect.yMin, _parallaxRect.yMax);
		transform.localPosition = new Vector3(x, y, transform.localPosition.z);
	}

	public override void UpdateState()
	{
		// The track is sampled at timer.gameplaySpeed, and the rect is rebuilt only when the
		// resulting velocity differs from the last one.
		_velocity = GetValueAtTime(timer.gameplaySpeed);
		if(_velocity != _prevVelocity) {
			RecalcRect();
		}
		_prevVelocity = _velocity;
	}
}
