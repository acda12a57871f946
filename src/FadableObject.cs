using UnityEngine;
using System;

/// <summary>
/// Fades everything under its object by one alpha: panels, widgets, tk2d sprites and text meshes,
/// particle systems and AnimatedAlphaTk2d, each kept in its own group with its starting alpha as
/// ceiling. A nested FadableObject takes over its own subtree; what it shows is its own alpha times
/// the alpha its parent FadableObject shows.
/// </summary>
public class FadableObject : MonoBehaviour
{
	float _alphaSelf = 1f;
	FadableObject _parent;

	IFadableGroup[] _groups;
	Fadable_FadableObject _children;

	bool _tweening;
	float _tweenFrom, _tweenTo, _tweenDuration, _tweenTime, _tweenDelay;
	Action<GameObject> _onTweenComplete;
	UI_Element _clockOwner;

	/// <summary>
	/// This object's own alpha. Setting it cancels a running tween.
	/// </summary>
	public float AlphaSelf
	{
		get { return _alphaSelf; }
		set
		{
			_tweening = false;
			_onTweenComplete = null;
			SetAlpha(value);
		}
	}

	/// <summary>
	/// The alpha shown: own alpha times the parents' alphas.
	/// </summary>
	float Alpha
	{
		get { return _parent != null ? _alphaSelf * _parent.Alpha : _alphaSelf; }
	}

	/// <summary>
	/// Builds the groups on the first call only. A FadableObject above this one adopts it, so a
	/// fader added later under an initialised one still follows it.
	/// </summary>
	public void Init()
	{
		if (_groups != null)
			return;

		// Assigned before the groups gather, since a nested fader reaches back here while they do.
		_groups = new IFadableGroup[]
		{
			new Fadable_UIPanel(),
			new Fadable_UIWidget(),
			new Fadable_tk2dBaseSprite(),
			new Fadable_tk2dTextMesh(),
			new Fadable_ParticleSystem(),
			new Fadable_AnimatedAlphaTk2d()
		};
		_children = new Fadable_FadableObject();

		foreach (var group in _groups)
			group.Init(this);
		_children.Init(this);

		// Nested faders that were initialised before this one follow it from now on.
		foreach (var child in GetComponentsInChildren<FadableObject>(true))
		{
			if (child != this && child._parent == null && child.FindParent() == this)
			{
				child._parent = this;
				child.UpdateAlpha();
			}
		}

		var parent = FindParent();
		if (parent != null)
			parent.AddChild(this);
	}

	/// <summary>
	/// The nearest FadableObject above this object, active or not.
	/// </summary>
	FadableObject FindParent()
	{
		if (transform.parent == null)
			return null;

		var parents = transform.parent.GetComponentsInParent<FadableObject>(true);
		return parents.Length > 0 ? parents[0] : null;
	}

	public void AddChild(FadableObject child)
	{
		if (child == null || child == this)
			return;

		Init();
		child.Init();

		if (child._parent != null && child._parent != this)
			child._parent.RemoveChild(child);

		// The child's own components leave this fader's groups; the child fades them itself.
		foreach (var group in _groups)
			group.RemoveData(child.gameObject);
		_children.AddData(child.gameObject);

		child._parent = this;
		child.UpdateAlpha();
	}

	public void RemoveChild(FadableObject child)
	{
		if ((object)child == null || _children == null)
			return;

		_children.RemoveData(child.gameObject);

		if (child._parent == this)
		{
			child._parent = null;
			child.UpdateAlpha();
		}
	}

	/// <summary>
	/// Applies the shown alpha to every group, then lets the nested faders do the same.
	/// </summary>
	public void UpdateAlpha()
	{
		if (_groups == null || !this)
			return;

		float alpha = Alpha;
		foreach (var group in _groups)
			group.alpha = alpha;

		_children.UpdateAlpha();
	}

	/// <summary>
	/// Moves AlphaSelf to alpha over fadeTime seconds after delay, then calls onComplete with this
	/// GameObject. A fadeTime of zero or below sets the alpha at once. A new tween replaces a running
	/// one, whose onComplete is then not called. The clock is that of the UI element the object
	/// belongs to, otherwise unscaled time (the mini-games fade their prompts in while timeScale is 0).
	/// </summary>
	public void TweenAlpha(float alpha, float fadeTime, float delay = 0f, Action<GameObject> onComplete = null)
	{
		_tweenFrom = _alphaSelf;
		_tweenTo = alpha;
		_tweenDuration = fadeTime;
		_tweenDelay = delay;
		_tweenTime = 0f;
		_onTweenComplete = onComplete;
		_clockOwner = GetComponentInParent<UI_Element>();
		_tweening = true;

		StepTween(0f);
	}

	void SetAlpha(float alpha)
	{
		_alphaSelf = alpha;
		UpdateAlpha();
	}

	void StepTween(float deltaTime)
	{
		if (_tweenDelay > 0f)
		{
			_tweenDelay -= deltaTime;
			if (_tweenDelay > 0f)
				return;

			// The fade starts from the alpha at the end of the delay, with the time left over.
			deltaTime = -_tweenDelay;
			_tweenFrom = _alphaSelf;
		}

		_tweenTime += deltaTime;
		float k = _tweenDuration > 0f ? Mathf.Clamp01(_tweenTime / _tweenDuration) : 1f;
		SetAlpha(Mathf.Lerp(_tweenFrom, _tweenTo, k));

		if (k < 1f)
			return;

		_tweening = false;
		var onComplete = _onTweenComplete;
		_onTweenComplete = null;
		if (onComplete != null)
			onComplete(gameObject);
	}

	float DeltaTime()
	{
		if (_clockOwner == null)
			return Time.unscaledDeltaTime;

		switch (_clockOwner.timeMode)
		{
			case UI_Element.TimeMode.Unscaled:
				return Time.unscaledDeltaTime;
			case UI_Element.TimeMode.Gameplay:
				return Game.GameManager.GameplayDeltaTime();
			default:
				return Time.deltaTime;
		}
	}

	void Update()
	{
		if (_tweening)
			StepTween(DeltaTime());
	}

	void OnDestroy()
	{
		if (_parent != null)
			_parent.RemoveChild(this);
	}
}
