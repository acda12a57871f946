/*
 * Lays out one help tip built from a prefab: an arrow at child 0, a back sprite at child 1 and a
 * label under the back. The controller sets dir, specification, callbacks and position right after
 * instantiation; Start then fills the label, picks the box's pivot from the room left on screen
 * and fires onShow. Update polls checkClose and asks the owning HelpElement to close, and Close
 * fires onClose and destroys the widget.
 */
using UnityEngine;
using Game;
using Custom;
using System;

public class HelpElementNGUI : MonoBehaviour
{
	public System.Action onShow;
	public System.Action onClose;
	public System.Func<bool> checkClose;

    public HelpDir dir;

	public HelpControllerNGUI.HelpElement parent;

    public string name;
    public string specification;

	public bool showing;

    private GameObject arrow;
    private UISprite back;
    private UILabel text;

    private float _width;
    private float _height;
    
	private void Awake()
	{
		this.showing = false;

		this._width = Screen.width;
		this._height = Screen.height;
		
		// Requires a HelpContainerNGUI in the scene; the widget is reparented under its UI root
		// with unit scale.
		UIRoot root = UnityEngine.Object.FindObjectOfType<HelpContainerNGUI>().uiRoot;
		this.transform.parent = root.transform;
		this.transform.localScale = Vector3.one;
	}

	private void Update()
	{
		// Runs every frame while checkClose stays true, because the parent's Close may decline
		// until its minimum lifespan has passed.
		if(this.checkClose != null && this.checkClose())
		{
			this.parent.Close();
		}
	}
	
	private void Start()
	{
		this.showing = true;

		if(this.dir != HelpDir.None)
		{
			this.arrow = this.transform.GetChild(0).gameObject;
			this.arrow.transform.localPosition = Vector3.zero;
		}
		
		this.back = this.transform.GetChild(1).GetComponent<UISprite>();
		this.text = this.transform.GetChild(1).GetChild(0).GetComponent<UILabel>();
		this.text.SetPlainText(this.specification);

		float arrowOffset = 0f;
		
		if(this.dir == HelpDir.None)
		{
			// No arrow for HelpDir.None, so arrowOffset stays 0.
			DestroyImmediate(this.transform.GetChild(0).gameObject);
		}
		else
		{
			// Half the arrow sprite's height, used to shift the box clear of the arrow.
			arrowOffset = this.arrow.transform.GetChild(0).GetComponent<UISprite>().height / 2;
		}
		
		Plane[] planes = GeometryUtility.CalculateFrustumPlanes(GameManager.GUICamera);

		Bounds backBounds = this.back.CalculateBounds(null);

		Vector3 localPosition = Vector3.zero;

		// GeometryUtility returns planes in the order left, right, bottom, top, near, far, with
		// positive distances inside the view, so these are the tip's distances to each screen
		// edge.
		float leftDistance = planes[0].GetDistanceToPoint(this.transform.position);
		float rightDistance = planes[1].GetDistanceToPoint(this.transform.position);
		float botDistance = planes[2].GetDistanceToPoint(this.transform.position);
		float topDistance = planes[3].GetDistanceToPoint(this.transform.position);

		
		UIRoot root = this.GetComponentInParent<UIRoot>();
		// Bounds are scaled by the UI root so the box size is in the same world units as the plane
		// distances.
		float backWidth = backBounds.size.x * root.transform.localScale.x;
		float backHeight = backBounds.size.y * root.transform.localScale.y;

		switch(this.dir)
		{
			case HelpDir.Top:
				this.arrow.transform.localEulerAngles = Vector3.forward * 180;
				// Example: 3 units of room on the left and a box 2 units wide gives a TopRight
				// pivot, so the box extends left of the tip; with less room it takes a TopLeft
				// pivot shifted right by arrowOffset.
				if(leftDistance > backWidth)
				{
					this.back.pivot = UIWidget.Pivot.TopRight;
					this.back.transform.localPosition = Vector3.zero;
				}
				else
				{
					this.back.pivot = UIWidget.Pivot.TopLeft;
					this.back.transform.localPosition = Vector3.right * arrowOffset;
				}
				break;
			case HelpDir.Down:
				if(leftDistance > backWidth)
				{
					this.back.pivot = UIWidget.Pivot.BottomRight;
					this.back.transform.localPosition = Vector3.zero;
				}
				else
				{
					this.back.pivot = UIWidget.Pivot.BottomLeft;
					this.back.transform.localPosition = Vector3.right * arrowOffset;
				}
				break;
			case HelpDir.Right:
				this.arrow.transform.localEulerAngles = Vector3.forward * 90;
				// Room enough below for the box's height, so the box hangs downward from its top
				// edge; too close to the bottom edge, it stands up from its bottom edge instead.
				if(botDistance > backHeight)
				{
					this.back.pivot = UIWidget.Pivot.TopRight;
					this.back.transform.localPosition = Vector3.down * arrowOffset;
				}
				else
				{
					this.back.pivot = UIWidget.Pivot.BottomRight;
					this.back.transform.localPosition = Vector3.up * arrowOffset;
				}
				break;
			case HelpDir.Left:
				this.arrow.transform.localEulerAngles = Vector3.forward * -90;
				if(botDistance > backHeight)
				{
					this.back.pivot = UIWidget.Pivot.TopLeft;
					this.back.transform.localPosition = Vector3.down * arrowOffset;
				}
				else
				{
					this.back.pivot = UIWidget.Pivot.BottomLeft;
					this.back.transform.localPosition = Vector3.up * arrowOffset;
				}
				break;
			case HelpDir.None:
				this.back.pivot = UIWidget.Pivot.Center;
				this.back.transform.localPosition = Vector3.zero;
				break;
		}

		// Skipped outside play mode and when there is no arrow.
		if(this.dir != HelpDir.None && Application.isPlaying)
		{
			Animation anim = this.arrow.GetComponent<Animation>();
			AnimationExt.Play(this.arrow, 0.0f, AnimationExt.Mode.StopOthers, anim.GetClip("Arrow"), AnimationExt.Direction.Forward, null, null, GameManager.UnscaledTime, GameManager.UnscaledDeltaTime);
		}

		if(this.onShow != null)
		{
			this.onShow();
		}
	}
	
	public void Close()
	{
		// onClose runs before the GameObject is destroyed.
		if(this.onClose != null)
		{
			this.onClose();
		}
		
		DestroyImmediate(this.gameObject);
	}
}
