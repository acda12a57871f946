/*
 * Builds a row of letter containers from per-character info and serves as the board for a
 * letter-placing puzzle. Predefined positions get a fixed, non-draggable letter; all other
 * containers are cleaned so they wait for a letter. Empty containers next to predefined ones get
 * wider colliders that reach into the neighbour's space. The query methods then scan the
 * containers array that SetData fills.
 */
using UnityEngine;
using Custom;
using Game;

public class UI_Sentence : UI_DataList
{
    public UI_LetterContainer containerPrefab = null;
    public UI_Letter letterPrefab = null;
    public AnimationClip animOnOpen = null;

    private UI_LetterContainer[] containers = new UI_LetterContainer[] {};

    public void SetData(UI_LetterContainer.CharInfo[] letterInfos)
    {
        // Sorting is turned off so the grid keeps data order and the containers array index
        // matches the character position.
        grid.sorting = UIGrid.Sorting.None;

        SetData(letterInfos, containerPrefab);

        containers = new UI_LetterContainer[CurrentElements.Length];
        for (int i = 0; i < CurrentElements.Length; i++)
        {
            UI_LetterContainer container = CurrentElements[i].GetComponent<UI_LetterContainer>();

            // Every element must carry a UI_LetterContainer; otherwise SetData throws.
            if(container == null)
                throw new UnityException();

            containers[i] = container;
        }
        
        for (int i = 0; i < containers.Length; i++)
        {
            var container = containers[i];
            var info = container.GetData();

            if (!info.isPredefined)
            {
                container.Clean();
                continue;
            }

            // The letter is parented to its container at local zero, and its scale is copied from
            // the prefab after the reparent.
            var go = ((GameObject)Instantiate(letterPrefab.gameObject));
            var trans = go.transform;
            trans.parent = container.transform;
            trans.localPosition = Vector3.zero;
            trans.localScale = letterPrefab.transform.localScale;

            var letter = trans.GetComponent<UI_Letter>();
            letter.SetDraggable(false);
            letter.Data = info.ch;

            container.SetLetter(letter);
        }

        // The baseline size comes from the prefab's collider, not from the instances this method
        // changes.
        var containerCollider = containerPrefab.GetComponent<BoxCollider>();

        Vector3 center = containerCollider.center; 
        Vector3 size = containerCollider.size;
        for (int i = 0; i < containers.Length; i++)
        {
            if (containers[i].GetData().isPredefined)
                continue;

            BoxCollider cur_col = containers[i].GetComponent<BoxCollider>();

            bool leftPredefined = i > 0 && containers[i - 1].GetData().isPredefined;
            bool rightPredefined = i < containers.Length - 1 && containers[i + 1].GetData().isPredefined;

            if(leftPredefined && rightPredefined)
            {
                // Between two predefined letters the width doubles around the same center.
                // Example: width 1 spans from -1 to +1.
                cur_col.size = size + Vector3.right * size.x;
            }
            else if(leftPredefined)
            {
                // The width grows by half and the center moves left a quarter, so the right edge
                // stays and the box reaches half a cell over the left neighbour. Example: width 1
                // spans from -1 to +0.5.
                cur_col.size = size + Vector3.right * (size.x * 0.5f);
                cur_col.center = center + Vector3.left * (size.x * 0.25f);
            }
            else if(rightPredefined)
            {
                // Mirror of the left case, so the box reaches half a cell over the right
                // neighbour.
                cur_col.size = size + Vector3.right * (size.x * 0.5f);
                cur_col.center = center + Vector3.right * (size.x * 0.25f);
            }
        }
    }

    public UI_LetterContainer GetFirstEmptyContainer()
    {
        foreach (UI_LetterContainer cont in containers)
        {
            if(cont.IsEmpty())
                return cont;
        }

        // Null when every container holds a letter.
        return null;
    }

    public bool AllCorrect()
    {
        // Returns true when there are no containers, for example before SetData.
        foreach (UI_LetterContainer cont in containers)
        {
            if(!cont.IsCorrect())
                return false;
        }

        return true;
    }

    public void HideBack()
    {
        foreach (UI_LetterContainer cont in containers)
        {
            cont.SetState(UI_LetterContainer.State.BackHide);
        }
    }

    protected override void InitHandler()
    {
        base.InitHandler();
    }

    protected override void SetActiveHandler(bool active)
    {
        base.SetActiveHandler(active);
    }

    protected override void OpenHandler()
    {
        base.OpenHandler();

        if (animOnOpen != null)
        {
            // The open clip plays on the gameplay clock, not Unity's Time.
            gameObject.Play(0.0f, Custom.AnimationExt.Mode.StopOthers, animOnOpen, Custom.AnimationExt.Direction.Forward, null, null,
                            GameManager.GameplayTime, GameManager.GameplayDeltaTime);
        }
    }

    protected override void CloseHandler()
    {
        base.CloseHandler();
    }

    public override float GetOpenTime()
    {
        return base.GetOpenTime();
    }

    public override float GetCloseTime()
    {
        return base.GetCloseTime();
    }

    protected override void OnClickHandler()
    {
        base.OnClickHandler();
    }

    protected override void OnClickChild(UI_Element child)
    {
        base.OnClickChild(child);
    }
    protected override void OnHoverHandler(bool isOver)
    {
        base.OnHoverHandler(isOver);
    }

    protected override void OnHoverChild(UI_Element child, bool isOver)
    {
        base.OnHoverChild(child, isOver);
    }
}
