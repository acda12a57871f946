/*
 * Builds a scroll list of chapters, each a chapter caption followed by that chapter's scene
 * captions, and reports a chosen scene by its GlobalId. Chapter rows are shorter than grid cells,
 * so OnReposition shifts rows upward to close the gap after the base layout. Centering takes part
 * in three hooks. ValidateElements drops chapter captions from the snap candidates,
 * ClosestCorrected moves the target scene to the next one or onto its chapter caption, and
 * CenterCorrected sizes the center for a chapter row. Opening enables repositioning and fills the
 * list; if the content can't scroll, the vertical scroll bar is detached until close.
 */
using System;
using System.Collections.Generic;
using Custom;
using Game;
using UnityEngine;


public class UI_SceneList : UI_DataList
{
    public delegate void OnSceneSelectedDelegate(Int32 index);

    public Game.UI_ChapterCaption chapterCaptionPrefab;
    public Game.UI_SceneCaption sceneCaptionPrefab;
    public Single chapterHeight;
    public OnSceneSelectedDelegate onSceneSelectedCallback = null;

    GameManager.Chapter[] availableChapters = new GameManager.Chapter[0];

    bool _canReposition = false;
    UIProgressBar _cachedVerticalSlider;

    public void SetObjects()
    {
        GameManager.Chapter[] chapters = GameManager.AvailableChapters;
        int chapters_count = chapters.Length;

        for (int i = 0; i < chapters_count; i++)
        {
            GameManager.Chapter current_chapter = chapters[i];

            AddData<string, Game.UI_ChapterCaption>(new[] { current_chapter.nameKey }, chapterCaptionPrefab);
            
            // Element count before the scene batch, so only the new scene captions get the
            // callback. Example: 3 elements before and 4 scenes give indices 3 to 6.
            Int32 count = CurrentElements.Length;
            AddData<GameManager.PlayableScene, Game.UI_SceneCaption>(current_chapter.scenes, sceneCaptionPrefab);
            for (Int32 j = CurrentElements.Length; count < j; count++)
                ((Game.UI_SceneCaption)CurrentElements[count]).onSceneSelectedCallback = OnSceneSelected;
        }
    }

    void OnDragFinished()
    {
        Recenter();
    }

    protected override void ValidateElements(ref List<Transform> elements)
    {
        for (int i = 0; i < elements.Count; i++)
        {
            // Chapter captions are never snap candidates; `i--` re-checks the element that moved
            // into the removed slot.
            if (elements[i].GetComponent<Game.UI_ChapterCaption>())
            {
                elements.RemoveAt(i--);
            }
        }
    }

    protected override void ClosestCorrected(ref Transform closest)
    {
        Game.UI_SceneCaption scene_closest = closest.GetComponent<Game.UI_SceneCaption>();
        if (scene_closest == null) return;

        UI_Element[] elements = CurrentElements;
        int correctedGlobalId = 0;

        int real_id = 0;

        // Counts scene captions from index 1, skipping chapter captions, until the count equals
        // the scene's GlobalId. Example: [Ch0, S, S, Ch1, S] with GlobalId 2 gives real_id 4.
        for (int i = 1; i < elements.Length; i++)
        {
            if (elements[i].GetComponent<Game.UI_ChapterCaption>())
                continue;

            if (scene_closest.Data.GlobalId == correctedGlobalId)
            {
                real_id = i;
                break;
            }
            else
            {
                correctedGlobalId++;
            }
        }
        
        Vector3 localTarget = closest.position - CenterPoint;

        if (real_id < elements.Length-1 && localTarget.y > 0)
        {
            // The offset divided by lossyScale gives grid units; the remainder within one cell
            // over cellHeight gives 0 to 1. Example: cell 100 and offset 135 give 0.35, above 0.3,
            // so the next element is used.
            if (((localTarget.y / grid.transform.lossyScale.y) % grid.cellHeight) / grid.cellHeight > 0.3f)
            {
                real_id++;
                scene_closest = elements[real_id].GetComponent<Game.UI_SceneCaption>();

                // The next element is a chapter caption, so the scene after it is taken.
                if (scene_closest == null)
                {
                    real_id++;
                    scene_closest = elements[real_id].GetComponent<Game.UI_SceneCaption>();
                }

                closest = scene_closest.transform;
            }
        }

        // The first scene of a chapter (LocalId 0) snaps to the element before it, its chapter
        // caption.
        if(scene_closest.Data.LocalId == 0)
        {
            closest = elements[real_id - 1].transform;
        }
    }

    protected override void CenterCorrected(Transform closest, ref Vector3 center)
    {
        Game.UI_ChapterCaption chapter_closest = closest.GetComponent<Game.UI_ChapterCaption>();
        if (chapter_closest == null) return;
        
        Vector3[] corners = scrollView.panel.worldCorners;
        // Same top-edge anchor as CenterPoint, but moved down half a chapter row instead of half a
        // cell.
        center = (corners[1] + corners[2]) * 0.5f + chapterHeight * new Vector3(0.0f, -0.5f, 0.0f) * grid.transform.lossyScale.y;
    }

    protected override Vector3 CenterPoint
    {
        get
        {
            Vector3[] corners = scrollView.panel.worldCorners;
            return (corners[1] + corners[2]) * 0.5f + grid.cellHeight * new Vector3(0.0f, -0.5f, 0.0f) * grid.transform.lossyScale.y;
        }
    }

    protected override void OnReposition()
    {
        // Off outside Open/Close, so layouts triggered at other times get no chapter shift.
        if(!_canReposition)
            return;

        base.OnReposition();
        // Example: cellHeight 100 and chapterHeight 60 give 20. Chapter 0's caption moves 0 and
        // its scenes 20; chapter 1's caption moves 40 and its scenes 60.
        float delta_height = (grid.cellHeight - chapterHeight) * 0.5f;

        var chapters = GameManager.AvailableChapters;
        int chapters_count = chapters.Length;

        int elements_index = 0;
        Single shift_steps = 0;

        for (int i = 0; i < chapters_count; i++)
        {
            // Stops early if the elements run out before the chapter data does.
            if(elements_index >= CurrentElements.Length)
                return;

            CurrentElements[elements_index++].transform.localPosition += new Vector3(0.0f, delta_height * shift_steps, 0.0f);
            shift_steps++;

            if (elements_index >= CurrentElements.Length)
                return;

            int scenes_count = chapters[i].scenes.Length;

            for (int j = 0; j < scenes_count; j++)
            {
                CurrentElements[elements_index++].transform.localPosition += new Vector3(0.0f, delta_height * shift_steps, 0.0f);
            }

            shift_steps++;
        }
    }

    void OnSceneSelected(GameManager.PlayableScene selected)
    {
        if (onSceneSelectedCallback != null)
            onSceneSelectedCallback.Invoke(selected.GlobalId);
    }

    protected override void InitHandler()
    {
        base.InitHandler();
        SetActive(true);
    }

    protected override void OpenHandler()
    {
        // Set before SetObjects, so layouts during filling already apply the chapter shift.
        _canReposition = true;
        SetObjects();
        base.OpenHandler();
        // Cached so CloseHandler can put the scroll bar back; CloseHandler depends on OpenHandler
        // having run first.
        _cachedVerticalSlider = scrollView.verticalScrollBar;

        if(!CanScrollEnable)
        {
            //turn off scrollbar
            _cachedVerticalSlider.value = 0.0f;
            _cachedVerticalSlider.enabled = false;
            // Detached so the scroll view no longer drives the disabled bar.
            scrollView.verticalScrollBar = null;
            Recenter();
        }
    }

    protected override void CloseHandler()
    {
        _canReposition = false;
        // Restores the scroll bar that OpenHandler may have detached.
        _cachedVerticalSlider.enabled = true;
        scrollView.verticalScrollBar = _cachedVerticalSlider;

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
