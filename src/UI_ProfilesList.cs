/*
 * Lists the saved player profiles as caption elements and reports selection to
 * onProfileSelectedCallback. OnProfileSelected remembers the last selected name in _lastSelected
 * and reactivates the previous caption when a different one is chosen. SetActiveHandler toggles
 * every caption except that remembered one. AddProfile, DeleteProfile and SelectProfile find
 * captions by comparing each caption's name data.
 */
using Game;
using UnityEngine;

public class UI_ProfilesList : UI_DataList
{
    public delegate void OnProfileSelectedDelegate(string selected);
    public delegate void OnProfileDeletedDelegate(string selected);

    public Game.UI_ProfileCaption profileCaptionPrefab;
    public OnProfileSelectedDelegate onProfileSelectedCallback = null;
    public OnProfileDeletedDelegate onProfileDeletedCallback = null;

    string _lastSelected = string.Empty;

    public void SetObjects()
    {
        var players = ProfileManager.Players;
        int count = players.Length;
        string[] names_array = new string[count];

        for (int i = 0; i < count; i++)
        {
            names_array[i] = players[i].name;
        }

        // SetData replaces the list contents, and the loop below assumes CurrentElements follows
        // the order of names_array.
        SetData<string, Game.UI_ProfileCaption>(names_array, profileCaptionPrefab);

        for (int i = 0; i < count; i++)
            ((Game.UI_ProfileCaption) CurrentElements[i]).onProfileSelectedCallback = OnProfileSelected;
    }

    protected override void OnReposition()
    {
        base.OnReposition();
    }

    void OnProfileSelected(string selected)
    {
        // The outside callback runs before the previous caption is reactivated and before
        // _lastSelected changes.
        if (onProfileSelectedCallback != null)
            onProfileSelectedCallback.Invoke(selected);

        // Example: with "A" selected, choosing "B" calls SetActive(true) on A's caption and stores
        // "B". Choosing "A" again while "A" is last selected reactivates nothing.
        if (!string.IsNullOrEmpty(_lastSelected) && selected != _lastSelected)
        {
            foreach (UI_Element elem in CurrentElements)
            {
                if (((Game.UI_ProfileCaption) elem).data == _lastSelected)
                {
                    elem.SetActive(true);
                    break;
                }
            }
        }

        _lastSelected = selected;
    }

    public void AddProfile(string selected)
    {
        Game.UI_ProfileCaption[] added_captions =
            AddData<string, Game.UI_ProfileCaption>(new[] {selected}, profileCaptionPrefab); 

        // AddData returns only the new captions, so only they get the callback and are opened.
        foreach (Game.UI_ProfileCaption caption in added_captions)
        {
            caption.onProfileSelectedCallback = OnProfileSelected;
            OpenElement(caption);
        }

        // Reposition lays out the grid again and Recenter brings the list back to its center
        // point.
        Reposition();
        Recenter();
    }

    public void DeleteProfile(string selected)
    {
        // Only the first caption with a matching name is closed and removed.
        foreach (UI_Element elem in CurrentElements)
        {
            if (((Game.UI_ProfileCaption) elem).data == selected)
            {
                CloseElement(elem);
                RemoveChild(elem);
                break;
            }
        }
    }

    public void SelectProfile(string name)
    {
        foreach (UI_Element elem in CurrentElements)
        {
            if (((Game.UI_ProfileCaption) elem).data == name)
            {
                // Runs the same click path as a real click, so the caption's selection callback
                // fires.
                elem.OnClick();
                break;
            }
        }
    }

    protected override Vector3 CenterPoint
    {
        get
        {
            Vector3[] corners = scrollView.panel.worldCorners;
            // Midpoint of the panel's top edge (world corners 1 and 2), moved down half a cell
            // scaled to world space: where the first row's center sits when the list is flush with
            // the top.
            return (corners[1] + corners[2]) * 0.5f + grid.cellHeight * new Vector3(0.0f, -0.5f, 0.0f) * grid.transform.lossyScale.y;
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

        // The caption that was last selected keeps its own state; every other caption follows
        // `active`.
        if (string.IsNullOrEmpty(_lastSelected))
        {
            foreach (UI_Element elem in CurrentElements)
                elem.SetActive(active);
        }
        else
        {
            foreach (UI_Element elem in CurrentElements)
            {
                if (((Game.UI_ProfileCaption) elem).data != _lastSelected)
                    elem.SetActive(active);
            }
        }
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
