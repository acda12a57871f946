/*
 * Builds a help tip at runtime from three Resources prefabs (arrow, back sprite and text) placed
 * as children of this object, and removes them on Close. Placement uses fixed world-space
 * thresholds and offsets. Close starts a coroutine that, after half a second, shows the element
 * linked in nextHelp with the same callbacks, so a chain set up by HelpControllerTK runs tip by
 * tip. With ExecuteInEditMode, Update rebuilds a preview in the editor while visibleEditor is set.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
[ExecuteInEditMode]
public class HelpElementTK : MonoBehaviour
{
    public HelpDir dir;
    [TextArea]
 
    public string text;
    public string name;
    public bool visibleEditor;
    [HideInInspector]
    public HelpElementTK nextHelp;
    [HideInInspector]
    public bool show;
    [HideInInspector]
    public bool showing;

    private GameObject arrow;
    private tk2dTiledSprite back;
    private tk2dTextMesh textMesh;

    private System.Action actionShow;
    private System.Action actionClose;

    /// <summary>
    /// Reference width and height in world units for the side choices in Show.
    /// </summary>
    private float width = 83;
    private float height = 48;
    
    private void Start()
    {
        // i-- then i++ keeps i at 0, so each pass destroys the current first child;
        // DestroyImmediate lowers childCount, so the loop runs until no children remain.
        for (int i = 0; i < transform.childCount; i--, i++)
            DestroyImmediate(transform.GetChild(i).gameObject);

        showing = false;
    }

    private void Update()
    {
        // Edit mode only: the preview is torn down and rebuilt on every editor update.
        if (Application.isPlaying)
            return;

        Close();

        if (visibleEditor)
            Show(null, null);
    }

    public void Show(System.Action onShow, System.Action onClose)
    {
        showing = true;

        actionShow = onShow;
        actionClose = onClose;

        if (dir != HelpDir.None)
        {
            // Created first, so after Start has cleared the children the arrow is child 0, which
            // the animation call below relies on.
            arrow = (GameObject)Instantiate(Resources.Load<GameObject>("GUI/Help/HelpElementArrow"));
            arrow.transform.parent = transform;
            arrow.transform.position = transform.position;
        }

        back = ((GameObject)Instantiate(Resources.Load<GameObject>("GUI/Help/HelpElementBack"))).GetComponent<tk2dTiledSprite>();
        back.transform.parent = transform;

        textMesh = (Instantiate(Resources.Load<GameObject>("GUI/Help/HelpText")) as GameObject).GetComponent<tk2dTextMesh>();
        textMesh.transform.parent = transform;
        textMesh.text = text;
        textMesh.Init(true);

        switch (dir)
        {
            case HelpDir.Top:
                arrow.transform.localEulerAngles = Vector3.forward * 180;
                // Right-side test: 83 / 10 * 7 = 58.1, so a tip at x 60 puts the box to its left
                // with the UpperRight anchor and one at x 40 puts it to its right.
                if (transform.position.x > width / 10 * 7)
                {
                    back.anchor = tk2dBaseSprite.Anchor.UpperRight;
                    back.transform.position = transform.position;
                    textMesh.transform.position = transform.position + Vector3.left * 15 + Vector3.down * 0.6f;
                }
                else
                {
                    back.anchor = tk2dBaseSprite.Anchor.UpperLeft;
                    back.transform.position = transform.position + Vector3.right * 3;
                    textMesh.transform.position = transform.position + Vector3.right * 3.7f + Vector3.down * 0.3f;
                }
                break;
            case HelpDir.Down:
                if (transform.position.x > width / 10 * 7)
                {
                    back.anchor = tk2dBaseSprite.Anchor.LowerRight;
                    back.transform.position = transform.position;
                    textMesh.transform.position = transform.position + Vector3.left * 15 + Vector3.up * 7.5f;
                }
                else
                {
                    back.anchor = tk2dBaseSprite.Anchor.LowerLeft;
                    back.transform.position = transform.position + Vector3.right * 3;
                    textMesh.transform.position = transform.position + Vector3.right * 3.7f + Vector3.up * 7.5f;
                }
                break;
            case HelpDir.Left:
                arrow.transform.localEulerAngles = Vector3.forward * 90;
                // -48 / 2 = -24: above y -24 the box hangs down from the tip, below it the box
                // stands up from it.
                if (transform.position.y > -height / 2)
                {
                    back.anchor = tk2dBaseSprite.Anchor.UpperRight;
                    back.transform.position = transform.position + Vector3.down * 2;
                    textMesh.transform.position = transform.position + Vector3.left * 15.2f + Vector3.down * 2.5f;
                }
                else
                {
                    back.anchor = tk2dBaseSprite.Anchor.LowerRight;
                    back.transform.position = transform.position + Vector3.up * 2;
                    textMesh.transform.position = transform.position + Vector3.left * 15.2f + Vector3.up * 9.5f;
                }
                break;
            case HelpDir.Right:
                arrow.transform.localEulerAngles = Vector3.forward * 270;
                if (transform.position.y > -height / 2)
                {
                    back.anchor = tk2dBaseSprite.Anchor.UpperLeft;
                    back.transform.position = transform.position + Vector3.down * 2;
                    textMesh.transform.position = transform.position + Vector3.right * 0.7f + Vector3.down * 2.5f;
                }
                else
                {
                    back.anchor = tk2dBaseSprite.Anchor.LowerLeft;
                    back.transform.position = transform.position + Vector3.up * 2;
                    textMesh.transform.position = transform.position + Vector3.right * 0.7f + Vector3.up * 9.5f;
                }
                break;
            case HelpDir.None:
                back.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
                back.transform.position = transform.position;
                textMesh.transform.position = transform.position + Vector3.left * 7 + Vector3.up * 3.5f;
                break;
            default:
                break;
        }

        if (dir != HelpDir.None)
        {
            // The arrow animation runs only in play mode and on gameplay time.
            if (Application.isPlaying)
                Custom.AnimationExt.Play(
                    gameObject.transform.GetChild(0).gameObject,
                    0.0f,
                    Custom.AnimationExt.Mode.StopOthers,
                    gameObject.transform.GetChild(0).gameObject.GetComponent<Animation>().GetClip("Arrow"),
                    Custom.AnimationExt.Direction.Forward,
                    null, null, Game.GameManager.GameplayTime, Game.GameManager.GameplayDeltaTime);
        }		

        show = true;

        if (actionShow != null)
            actionShow();
    }

    public void Close()
    {
        if (arrow != null)
            DestroyImmediate(arrow);

        if (back != null)
            DestroyImmediate(back.gameObject);

        if (textMesh != null)
            DestroyImmediate(textMesh.gameObject);

        // Runs before the next tip is scheduled; ShowNext passes the same callbacks on, so onClose
        // fires once per tip in the chain.
        if (actionClose != null)
            actionClose();

        show = false;

        StartCoroutine(ShowNext());
    }

    private IEnumerator ShowNext()
    {
        // Half-second gap between one tip closing and the next appearing.
        yield return new WaitForSeconds(0.5f);

        if(nextHelp != null)
            nextHelp.Show(actionShow, actionClose);

        nextHelp = null;
    }
}
