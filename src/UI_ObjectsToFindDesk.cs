using Game;

/// <summary>
/// The desk of names of the objects to find, one UI_ObjectToFindCaption per object.
/// </summary>
public class UI_ObjectsToFindDesk : UI_DataList
{
    public UI_ObjectToFindCaption captionPrefab = null;

    public void SetObjects(ObjectToFind[] objects)
    {
        SetData(objects, captionPrefab);
    }

    public UI_ObjectToFindCaption GetCaption(ObjectToFind otf)
    {
        foreach (UI_Element element in CurrentElements)
        {
            UI_ObjectToFindCaption caption = element as UI_ObjectToFindCaption;
            if (caption != null && caption.Data == otf)
                return caption;
        }

        return null;
    }

    /// <summary>
    /// Strikes the caption of the found object. A group has one caption, struck once every member
    /// of the group is found.
    /// </summary>
    public void OnObjectClick(ObjectToFind otf)
    {
        if (otf.type != OTFType.Group)
        {
            UI_ObjectToFindCaption caption = GetCaption(otf);
            if (caption != null)
                caption.OnFound();
            return;
        }

        foreach (ObjectToFind member in QuestManager.GetOtfInGroup(otf.caption))
        {
            if (!member.isFound)
                return;
        }

        foreach (UI_Element element in CurrentElements)
        {
            UI_ObjectToFindCaption caption = element as UI_ObjectToFindCaption;
            if (caption != null && caption.Data.type == OTFType.Group && caption.Data.caption == otf.caption)
                caption.OnFound();
        }
    }
}
