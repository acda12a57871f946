/*
 * Inventory slot element showing a TalviTra.Item: setting Data rebuilds its sprite and shadow from
 * the current scene collection, layers them above the enclosing UIPanel and sizes its BoxCollider
 * to the sprite. A click broadcasts the item through Messenger.
 */
using UnityEngine;

public class UI_InventoryItem : UI_Element, IDataApplyable<TalviTra.Item> {
  // REFERENCES //////////////////////////////////////////////////////

  public tk2dSprite
    sprite,
    shadow;

  // GETTERS/SETTERS ////////////////////////////////////////////////////////////////////////////////

  // SO
  public TalviTra.Item data { get; private set; }
  public TalviTra.Item Data {
    get { return data; }
    set {
      // RECORD
      data = value;

      // referenced
      sprite.Collection = CollectionHolder.currentSceneCollection;
      // Built after the collection swap and before SetSprite looks names up in it.
      sprite.Build();

      shadow.Collection = CollectionHolder.currentSceneCollection;
      shadow.Build();

      // edit them
      sprite.transform.localPosition = Vector3.zero;
      shadow.transform.localPosition = Vector3.zero;

      sprite.SetSprite(data.spriteName);
      sprite.MakePixelPerfect();

      shadow.SetSprite(data.shadowName);
      shadow.MakePixelPerfect();

      // Applied after the position resets and MakePixelPerfect, so the item's shadow offset is not
      // overwritten.
      shadow.transform.localPosition = data.shadowPosition;
      shadow.scale = Vector3.one;
      sprite.scale = Vector3.one;


      // sorting
      var panel = sprite.GetComponentInParent<UIPanel>();
      // Without a UIPanel above the sprite there is no base order to sort against.
      if (panel == null) throw new System.NullReferenceException("UIPanel component is absent.");
      var order = panel.sortingOrder;

      // set UI sort order
      sprite.SortingOrder = order + 2;
      // Shadow draws just under the sprite: panel order 5 gives shadow 6 and sprite 7.
      shadow.SortingOrder = order + 1;

      var boxCol = GetComponent<BoxCollider>();
      boxCol.size = sprite.CurrentSprite.boundsData[1];
    }
  }

  // INIT ///////////////////////////////////////////////////////////////////////////////////////////

  protected override void InitHandler() {

  }

  // MEMBER METHODS /////////////////////////////////////////////////////////////////////////////////

  protected override void OpenHandler() { }
  protected override void CloseHandler() { }
  protected override void SetActiveHandler(bool active) { }
  /// <summary>
  /// Sends the current data, which is null if Data was never set.
  /// </summary>
  protected override void OnClickHandler() { Messenger.Broadcast(GameEvent.UI_OnClickInventoryItem.ToString(), data); }
  protected override void OnHoverHandler(bool isOver) { }

}
