/*
 * Handles drag and drop for one letter. On pickup it clears the letter container it sits in and
 * marks the letter as dragged. On release it works out the drop target: a letter container
 * directly, or the container of a letter already placed there. If neither is found it uses the
 * default drag container, then re-parents the letter and hands it to the chosen container. A
 * letter still without a container when the drag ends is set to Unused.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(UI_Letter))]
public class DragLetter : UIDragDropItem 
{
	private UI_Letter letter = null;
	private GameObject defaultDragContainer;
	private SpringPosition sp;

	public GameObject GetDefaultDragContainer()
	{
		return defaultDragContainer;
	}

	public void SetDefaultDragContainer(GameObject go)
	{
		defaultDragContainer = go;
	}

	public void ForceDragToDefaultContainer()
	{
		OnDragDropRelease(defaultDragContainer);
	}

	public void ForceDragToContainer(GameObject go)
	{
		Vector3 p = transform.position;
		// The release re-parents the letter. Restoring the old world position and then springing
		// to local zero animates it into the new container instead of snapping it there.
		OnDragDropRelease(go);
		transform.position = p;
		sp = SpringPosition.Begin(gameObject, Vector3.zero, 15f);
	}

	protected override void OnDragDropStart()
	{
		if (transform.parent != null)
		{
			var ui_lc = transform.parent.GetComponent<UI_LetterContainer>();
			if (ui_lc != null)
			{
				ui_lc.Clean();
			}
		}
		letter.SetState(UI_Letter.State.OnDrag);
		base.OnDragDropStart();
	}

	protected override void OnDragDropMove(Vector2 delta)
	{
		// The pointer delta is scaled by the camera's orthographic size, so a drag covers the same
		// screen distance at any zoom.
		base.OnDragDropMove(delta * UICamera.currentCamera.orthographicSize);
	}

	protected override void OnDragDropRelease(GameObject surface)
	{
		UI_LetterContainer ui_lc = null;

		if (surface != null)
		{
			// try to layers container
			ui_lc = surface.GetComponent<UI_LetterContainer>();

			// try to get cell
			if (ui_lc == null)
			{
				UI_Letter ui_l = surface.GetComponent<UI_Letter>();
				if (ui_l != null)
				{
					ui_lc = ui_l.container;
				}
			}

			if (ui_lc != null)
			{
				surface = ui_lc.gameObject;
			}
			else
			{
				surface = defaultDragContainer;
				letter.container = null;
			}
		}
		else
		{
			surface = defaultDragContainer;
			letter.container = null;
		}

		letter.parent = surface.GetComponent<UI_Element>();

		base.OnDragDropRelease(surface);

		if (ui_lc != null)
		{
			// The letter is handed over only after the base release has re-parented it under the
			// container.
			ui_lc.SetLetter(letter);
		}
	}

	protected override void OnDragDropEnd()
	{
		if (letter.container == null)
		{
			letter.SetState(UI_Letter.State.Unused);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		letter = GetComponent<UI_Letter>();
	}
}
