using System;
using UnityEngine;

public class UI_HUD : UI_Element {
  /* CLASS FUNCTIONALITY ********************************************
    In-game HUD (U)ser-(I)nterface
  ******************************************************************/

  // GLOBAL VARIABLES ///////////////////////////////////////////////////////////////////////////////

  public static UI_HUD current;

  // INTERNAL STRUCTS ///////////////////////////////////////////////////////////////////////////////

  [System.Serializable]
  public class HUDLayer {
    /// <summary>
    /// Panel that receives elements whose type name appears in types.
    /// </summary>
    public Transform xform;
    [TypeListAttribute(new System.Type[] { typeof(UI_Window) })]
    public string[] types;
  }

  // PROPS & FIELDS /////////////////////////////////////////////////////////////////////////////////

  public float fadeBGTime = 0.5f;
  public float fadeBGAlpha = 1.0f;

  public HUDLayer[] hudLayers;
  public GameObject fadeBG;
  public UI_NodeMessage messageNode;

  protected int fadeBGCounter = 0;
  protected System.Collections.Generic.List<Transform> fadeStory = new System.Collections.Generic.List<Transform>();

  // METHODS ////////////////////////////////////////////////////////////////////////////////////////

  #region Messaging

  /* show message */
  public Message_Quest ShowMessageQuest(MessageData data) {
    // Returns null when the shown message is not a Message_Quest.
    return messageNode.ShowMessage(data) as Message_Quest;
  }

  #endregion // Messaging

  #region Panel Selection

  /* get panel transform by element class */
  public Transform GetPanel<T>() where T : UI_Element {
    Transform xform = null;
    // Matching uses the full type name string, so the strings in types must match exactly; the
    // first layer listing the type wins.
    var elemType = typeof(T).ToString();
    for (int i = 0; i < hudLayers.Length; i++) {
      var hudLayer = hudLayers[i];
      foreach (var type in hudLayer.types) {
        if (type == elemType) {
          xform = hudLayer.xform;
          break;
        }
      }
      if (xform != null) break;
    }
    return xform;
  }
  //.......................................................................
  /* get panel transform by element class */
  public Transform GetPanel(System.Type elementType) {
    Transform xform = null;
    var elemType = elementType.ToString();
    for (int i = 0; i < hudLayers.Length; i++) {
      var hudLayer = hudLayers[i];
      foreach (var type in hudLayer.types) {
        if (type == elemType) {
          xform = hudLayer.xform;
          break;
        }
      }
      if (xform != null) break;
    }
    return xform;
  }
  //.......................................................................
  /* get panel transform by UI element */
  public Transform GetPanel(UI_Element elem) {
    Transform xform = null;
    var elemType = elem.GetType().ToString();
    for (int i = 0; i < hudLayers.Length; i++) {
      var hudLayer = hudLayers[i];
      foreach (var type in hudLayer.types) {
        if (type == elemType) {
          xform = hudLayer.xform;
          break;
        }
      }
      if (xform != null) break;
    }
    return xform;
  }
  //.......................................................................
  /* attach element to specific panel on hud and place it to another level */
  public Transform ToPanel(UI_Element elem) {
    Transform xform = null;
    var elemType = elem.GetType().ToString();
    for (int i = 0; i < hudLayers.Length; i++) {
      var hudLayer = hudLayers[i];
      foreach (var type in hudLayer.types) {
        if (type == elemType) {
          xform = hudLayer.xform;
          break;
        }
      }
      if (xform != null) break;
    }
    if (xform != null) {
      // Placed one sorting order above the layer panel so it draws over the layer's own content
      // after reparenting.
      elem.transform.parent = xform;

      // ensure cached sprite is rendered after gameobject parent change
      var elemPanel = elem.GetComponent<UIPanel>();
      var layerPanel = xform.GetComponent<UIPanel>();
      if (elemPanel != null && layerPanel != null) elemPanel.sortingOrder = layerPanel.sortingOrder + 1;
    }
    return xform;
  }
  //.......................................................................
  /* attach element to given panel on hud */
  public void ToPanel(GameObject go, Transform panel) {
    if (panel == null) return;
    go.transform.parent = panel;

    var gop = go.GetComponent<UIPanel>();
    var tp = panel.GetComponent<UIPanel>();
    if (gop != null && tp != null) gop.sortingOrder = tp.sortingOrder + 1;
  }
  //.......................................................................
  /* attach element to specific panel on hud by assignment index */
  public void ToPanel(GameObject go, int index) {
    // Out-of-range index or missing layers leaves the object where it is.
    if (hudLayers == null || index < 0 || index >= hudLayers.Length) return;

    var panel = hudLayers[index].xform;
    go.transform.parent = panel;

    var gop = go.GetComponent<UIPanel>();
    var tp = panel.GetComponent<UIPanel>();
    if (gop != null && tp != null) gop.sortingOrder = tp.sortingOrder + 1;
  }

  #endregion // Panel Selection

  #region Focus on element

  /* if this method returns false, element focusing will be prevent */
  protected virtual bool CanFadeBG(UI_Element elem) { return true; }
  //.......................................................................
  /* add/remove focusing for a given element,
     pullg fade-bg him to panel of given element,
     it's type must be associated with on of types in hudLayers setup
   */
  protected void FadeBG(bool fadeIn, UI_Element elem, Transform panel) {
    // fadeStory is a stack of panels so the backdrop returns to the previous focused layer when
    // the top one unfocuses.
    if (fadeBG == null) return;
    if (!CanFadeBG(elem)) return;

    if (fadeIn) {
      // A null panel falls back to the first layer.
      if (hudLayers.Length > 0) fadeStory.Add(panel == null ? hudLayers[0].xform : panel);
    }
    else {
      // A fade-out with an empty stack throws here.
      fadeStory.RemoveAt(fadeStory.Count - 1);
      // With the stack empty the panel is null, and ToPanel then leaves the backdrop where it is.
      panel = (fadeStory.Count > 0) ? fadeStory[fadeStory.Count - 1] : null;
    }

    ToPanel(fadeBG, panel);
    // Toggling the backdrop off and on makes it render again after the parent change.
    fadeBG.SetActive(false);
    fadeBG.SetActive(true);

    fadeBGCounter += fadeIn ? 1 : -1;

    if (fadeIn && fadeBGCounter == 1) {
      // Only the first focus fades in, scaled by the remaining alpha: at alpha 0.4 and fadeBGTime
      // 0.5, the tween lasts 0.3 s.
      TypeExtensions.TweenAlpha(fadeBG, fadeBGAlpha, fadeBGTime * (1.0f - TypeExtensions.GetAlpha(fadeBG)));
    }
    else if (!fadeIn && fadeBGCounter == 0) {
      // Fades out only when the last focus is released.
      TypeExtensions.TweenAlpha(fadeBG, 0.0f, fadeBGTime);
    }

    if (fadeBGCounter < 0) fadeBGCounter = 0;
  }

  #endregion // Focus on element

  /* handle escape key event - method interface placed here */
  public virtual void OnEsc() { }

  /* set general game state of HUD that influence on visibilit of some elements */
  public virtual void SetState(GameState state, UI_Delegates.VoidDelegate onFinished = null) { }

  // INIT ///////////////////////////////////////////////////////////////////////////////////////////

  protected override void InitHandler() {
    // to globa accessor
    current = this;

    // clear vars
    fadeBGCounter = 0;

    if (fadeBG != null) TypeExtensions.SetAlpha(fadeBG, 0.0f);
  }
  //.......................................................................
  protected override void OpenHandler() {
    if (messageNode != null) messageNode.Open(0.0f);
  }

  // MEMBER METHODS /////////////////////////////////////////////////////////////////////////////////

  protected override void CloseHandler() { }
  protected override void SetActiveHandler(bool active) { }
  protected override void OnClickHandler() { }
  protected override void OnHoverHandler(bool isOver) { }

}
