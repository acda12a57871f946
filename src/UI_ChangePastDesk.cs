/*
 * List that builds one UI_InventoryItem per TalviTra.Item from a prefab and closes the entry whose
 * data matches a clicked item. After each base reposition, it moves every entry along y by half
 * its sprite height plus itemPositionShift, and along x by itemPositionShift.x.
 */
using UnityEngine;

public class UI_ChangePastDesk : UI_DataList
{
    public UI_InventoryItem objectToFindCaptionPrefab;
    public Vector2 itemPositionShift = Vector2.zero;

    public void SetObjects(TalviTra.Item[] objects)
    {
        SetData<TalviTra.Item, UI_InventoryItem>(objects, objectToFindCaptionPrefab);
    }

    /// <summary>
    /// Compares each entry's data with == and closes only the first match; an item not in the list
    /// leaves every entry open.
    /// </summary>
    public void onObjectClick(TalviTra.Item clickedObject)
    {
        foreach (UI_Element item in CurrentElements)
        {
            UI_InventoryItem invItem = item.gameObject.GetComponent<UI_InventoryItem>();
            if (invItem.data == clickedObject)
            {
                invItem.Close();
                break;
            }
        }
    }

    protected override void OnReposition()
    {
        base.OnReposition();

        // Runs after the base layout, so the shift is added on top of the positions it assigns.
        foreach (UI_Element element in CurrentElements)
        {
            UI_InventoryItem invItem = element.gameObject.GetComponent<UI_InventoryItem>();
            Bounds iconBounds = invItem.sprite.GetBounds();
            // extents.y is half the sprite height. A sprite 2 units tall with itemPositionShift
            // (0.5, 0.25) moves by (0.5, 1.25, 0).
            Vector3 shift = new Vector3(itemPositionShift.x, iconBounds.extents.y + itemPositionShift.y, 0f);
            invItem.transform.position += shift;
        }
    }

    protected override void InitHandler()
    {
        base.InitHandler();
    }

    protected override void OpenHandler()
    {
        base.OpenHandler();
    }

    protected override void CloseHandler()
    {
        base.CloseHandler();
    }

    protected override void SetActiveHandler(bool active)
    {
        base.SetActiveHandler(active);
    }

    protected override void OnClickHandler()
    {
        base.OnClickHandler();
    }

    protected override void OnHoverHandler(bool isOver)
    {
        base.OnHoverHandler(isOver);
    }
}
