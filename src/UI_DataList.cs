/// <summary>
/// Wraps a grid and a scroll view as one list element: it builds child entries from a data array,
/// lays them out, and springs the scroll panel onto an entry after a drag. SetData and AddData
/// create one prefab instance per item, pass the item in through IDataApplyable&lt;T&gt;.Data,
/// parent it under the grid and then call Reset. Reset sets the grid arrangement from limitType,
/// lays the grid out, then either recenters or pins the first entry when scrolling is off.
/// Drag-finished events from the scroll view and its scroll bars, hooked in InitHandler, lead to
/// Recenter, which picks an entry and passes it to CenterOn. CenterOn stores the chosen object in
/// _centeredObject, which the next Recenter reads to decide whether to step one entry.
/// </summary>
public class UI_DataList : UI_Element
{
    public enum LimitType
    {
        ByColumn,
        ByRow,
    }

    public UIGrid grid;
    public UIScrollView scrollView;

    /// <summary>
    /// Scrolling is enabled only when the child count is strictly greater than this value. With the
    /// default of 1, a single entry stays fixed and two entries enable scrolling.
    /// </summary>
    public int thresholdToScrollEnable = 1;

    /// <summary>
    /// Read by Reset. ByColumn lays the grid out horizontally with columns per line; ByRow, or any
    /// other value, lays it out vertically with rows per line.
    /// </summary>
    public LimitType limitType = LimitType.ByRow;
    public int rows = 1;
    public int columns = 1;

    /// <summary>
    /// Copied from grid.animateSmoothly in Awake. While it is true, Update lays the grid out again
    /// every frame.
    /// </summary>
    private bool smoothTween;

    /// <summary>
    /// Drag distance along the scroll axis, in touch units, beyond which Recenter moves one entry
    /// past the nearest one. Zero or a negative value turns this paging off.
    /// </summary>
    public float nextPageThreshold;
    /// <summary>
    /// Spring strength that CenterOn passes to SpringPanel.Begin.
    /// </summary>
    public float springStrength = 8f;

    /// <summary>
    /// Set by CenterOn to its target and cleared when it has no target or no panel. Recenter pages
    /// only when the nearest entry is this object.
    /// </summary>
    private UnityEngine.GameObject _centeredObject;

    public UI_Element[] CurrentElements
    {
        get
        {
            // Calls GetChildren on every read instead of keeping a cached array.
            return GetChildren();
        }
    }

    public virtual bool CanScrollEnable
    {
        get
        {
            return CurrentElements.Length > thresholdToScrollEnable;
        }
    }

    public virtual UI_Element GetFirstElement
    {
        get
        {
            // Returns null for an empty list, which Reset handles by resetting the scroll
            // position.
            return CurrentElements.Length > 0 ? CurrentElements[0] : null;
        }
    }

    protected virtual UnityEngine.Vector3 CenterPoint
    {
        get
        {
            UnityEngine.Vector3[] corners = scrollView.panel.worldCorners;
            // corners[0] and corners[2] are opposite corners of the panel, so their average is its
            // world center. For example, (0,0,0) and (4,2,0) give (2,1,0).
            return (corners[2] + corners[0]) * 0.5f;
        }
    }

    /// <summary>
    /// Sort the list of children and position them accordingly.
    /// </summary>
    private void RepositionInternal()
    {
        grid.Reposition();
    }

    /// <summary>
    /// Public entry to the same grid layout that Update runs every frame when smooth tweening is
    /// on.
    /// </summary>
    public void Reposition()
    {
        RepositionInternal();
    }

    /// <summary>
    /// DataList 의 요소 중 정해진 조건에 맞는 것만 걸러내는 함수.
    /// 스크롤 시 CenterOn 할 때 이 함수를 참조하여 결과 선정.
    /// </summary>
    /// <param name="elements">걸러낼 Element 목록</param>
    protected virtual void ValidateElements(ref System.Collections.Generic.List<UnityEngine.Transform> elements)
    {}

    /// <summary>
    /// 최초 스크롤끝을 눌렀을 때 가장 가까운 Element를 리턴하는데,
    /// 해당 위치에 있는 Child가 최적화된 Child일 수 있으므로 추가 작업이 필요하면 override하여 처리 
    /// </summary>
    /// <param name="closest">가장 가깝다고 판단된 Element</param>
    protected virtual void ClosestCorrected(ref UnityEngine.Transform closest)
    {
    }

    /// <summary>
    /// 최초 스크롤끝을 눌렀을 때 centerPoint를 추가적으로 처리할 필요가 있을 때 override
    /// </summary>
    /// <param name="closest"></param>
    /// <param name="center"></param>
    protected virtual void CenterCorrected(UnityEngine.Transform closest, ref UnityEngine.Vector3 center)
    {
    }

    /// <summary>
    /// Registered in InitHandler on the scroll view and on any scroll bar whose axis can move.
    /// </summary>
    private void OnDragFinished()
    {
        Recenter();
    }

    /// <summary>
    /// Does nothing when the grid has no children. Otherwise the chosen entry, or null when no
    /// entry is active, goes to CenterOn with the unshifted panel center. A null entry therefore
    /// clears _centeredObject.
    /// </summary>
    public void Recenter()
    {
        UnityEngine.Transform gridTransform = grid.transform;

        if (gridTransform.childCount == 0)
            return;

        // Calculate the panel's center in world coordinates
        UnityEngine.Vector3 center = CenterPoint;

        // Offset this value by the momentum
        UnityEngine.Vector3 momentum = scrollView.currentMomentum * scrollView.momentumAmount;
        // Estimates how much further the current momentum would carry the panel. Scaled by 0.01
        // and subtracted from the center, it gives the predicted resting point, so a fast flick
        // favours entries further along. That point is used only to choose the entry, never as the
        // spring target.
        UnityEngine.Vector3 offset = NGUIMath.SpringDampen(ref momentum, 9f, 2f);
        UnityEngine.Vector3 scrollEnd = center - offset * 0.01f;

        // Determine the closest child
        float min = float.MaxValue;
        // Stays null if no entry is active.
        UnityEngine.Transform closest = null;
        // Both index the filtered list, which holds only active entries.
        int closestIdx = 0; // for ElementList optimization
        int closestValidIdx = 0; // for ElementList optimization

        System.Collections.Generic.List<UnityEngine.Transform> elements = grid.GetChildList();
        // Subclasses may drop entries here; the list is passed by ref, so they may also replace
        // it.
        ValidateElements(ref elements);
        // Inactive entries are left out, so paging below steps to the next active entry.
        elements.RemoveAll(t => !t.gameObject.activeInHierarchy);

        int count = elements.Count;
        int validIdx = 0;
        for (int i = 0; i < count; ++i)
        {
            UnityEngine.Transform t = elements[i];

            if (t.gameObject.activeInHierarchy == false)
                continue; // 최적화를 위해 가까운 Element 판정에 비활성화된 녀석들 불포함

            // Squared distance gives the same order as true distance without a square root. The
            // comparison is strict, so on a tie the earlier entry wins.
            float sqrDist = (t.position - scrollEnd).sqrMagnitude;

            if (sqrDist < min)
            {
                min = sqrDist;
                closest = t;
                closestIdx = i;
                closestValidIdx = validIdx;
            }
            ++validIdx;
        }


        // Paging needs a positive threshold, a touch still reported by UICamera, and an entry
        // centered by an earlier CenterOn.
        if (nextPageThreshold > 0f && UICamera.currentTouch != null && _centeredObject != null)
        {
            // closest is elements[closestIdx], or null when no entry is active.
            if (_centeredObject.transform == closest)
            {
                UnityEngine.Vector3 totalDelta = UICamera.currentTouch.totalDelta;
                // Rotates the drag into this element's orientation so that its x and y line up
                // with the scroll axis.
                totalDelta = transform.rotation * totalDelta;

                float delta = 0f;
                switch (scrollView.movement)
                {
                    case UIScrollView.Movement.Horizontal:
                        delta = totalDelta.x;
                        break;
                    case UIScrollView.Movement.Vertical:
                        delta = totalDelta.y;
                        break;
                    default:
                        // A magnitude is never negative, so with free movement only the step to
                        // the previous entry can fire.
                        delta = totalDelta.magnitude;
                        break;
                }

                if (UnityEngine.Mathf.Abs(delta) > nextPageThreshold)
                {
                    // A positive delta steps back one entry. For example, closestValidIdx 2, delta
                    // 120 and threshold 80 select elements[1]. At the first entry the list stays
                    // there, unless a UIWrapContent sits on this object, in which case it wraps to
                    // the last entry.
                    if (delta > nextPageThreshold)
                    {
                        if (elements != null)
                        {
                            if (closestValidIdx > 0)
                                closest = elements[closestValidIdx - 1];
                            else
                                closest = GetComponent<UIWrapContent>() == null ?
                                    elements[0] : elements[elements.Count - 1];
                        }
                        else
                        {
                            if (closestValidIdx > 0)
                                closest = gridTransform.GetChild(closestValidIdx - 1);
                            else
                                closest = GetComponent<UIWrapContent>() == null ?
                                    gridTransform.GetChild(0) : gridTransform.GetChild(gridTransform.childCount - 1);
                        }
                    }
                    else if (delta < nextPageThreshold * -1f)
                    {
                        // A negative delta steps forward one entry. At the last entry it stays
                        // there, or wraps to the first entry when a UIWrapContent is present.
                        if (elements != null)
                        {
                            if (closestValidIdx < elements.Count - 1)
                                closest = elements[closestValidIdx + 1];
                            else
                                closest = GetComponent<UIWrapContent>() == null ?
                                    elements[elements.Count - 1] : elements[0];
                        }
                        else
                        {
                            if (closestValidIdx < gridTransform.childCount - 1)
                                closest = gridTransform.GetChild(closestValidIdx + 1);
                            else
                                closest = GetComponent<UIWrapContent>() == null ?
                                    gridTransform.GetChild(gridTransform.childCount - 1) : gridTransform.GetChild(0);
                        }
                    }
                }
            }
        }

        // Center the panel on the transform
        CenterOn(closest, center);

    }

    /// <summary>
    /// 감속하면서 타겟으로 이동
    /// </summary>
    /// <param name="target">최종 목적지</param>
    /// <param name="panelCenter">실제 계산속도에 영향을 주는 center</param>
    protected void CenterOn(
        UnityEngine.Transform target,
        UnityEngine.Vector3 panelCenter)
    {
        if (target != null
            && scrollView != null
            && scrollView.panel != null)
        {
            // Both hooks run before the offset is measured, so an override can swap the target or
            // shift the center the offset is taken from.
            ClosestCorrected(ref target);
            CenterCorrected(target, ref panelCenter);

            // Figure out the difference between the chosen child and the panel's center point
            UnityEngine.Transform panelTrans = scrollView.panel.cachedTransform;
            // Stored before the spring starts, so a drag that ends during the spring compares
            // against this target.
            _centeredObject = target.gameObject;
            UnityEngine.Vector3 localTarget = panelTrans.InverseTransformPoint(target.position);
            UnityEngine.Vector3 localCenter = panelTrans.InverseTransformPoint(panelCenter);
            // The offset is measured in panel-local space. With the target at (300,0) and the
            // center at (100,0), the offset is (200,0), and the panel springs to localPosition
            // minus (200,0,0), which brings the target onto the center.
            UnityEngine.Vector3 offset = localTarget - localCenter;

            // Offset shouldn't occur if blocked
            if (!scrollView.canMoveHorizontally) offset.x = 0f;
            if (!scrollView.canMoveVertically) offset.y = 0f;
            // Only in-plane motion is kept; axes the scroll view cannot move along were zeroed
            // above.
            offset.z = 0f;

            // Spring the panel to this calculated position
            SpringPanel.Begin(scrollView.panel.cachedGameObject,
                panelTrans.localPosition - offset, springStrength);
        }
        else
        {
            // A null target, or a missing scroll view or panel, leaves nothing centered, so the
            // next Recenter will not page.
            _centeredObject = null;
        }
    }

    /// <summary>
    /// Uses the current panel center with no momentum offset. It does nothing when the scroll view
    /// or its panel is missing.
    /// </summary>
    public void CenterOn(UnityEngine.Transform target)
    {
        if (scrollView != null
            && scrollView.panel != null)
        {
            UnityEngine.Vector3 panelCenter = CenterPoint;
            CenterOn(target, panelCenter);
        }
    }

    /// <summary>
    /// Reports the longest open time of this element and all its children. For example, a base time
    /// of 0.2 and children at 0.5 and 0.3 give 0.5.
    /// </summary>
    public override float GetOpenTime()
    {
        float thisTime = base.GetOpenTime();

        UI_Element[] children = GetAllChildren();

        if (children.Length == 0)
        {
            return thisTime;
        }

        float maxTime = thisTime;
        float currTime;

        foreach (UI_Element child in children)
        {
            currTime = child.GetOpenTime();
            if (currTime > maxTime)
            {
                maxTime = currTime;
            }
        }

        return maxTime;
    }

    /// <summary>
    /// Same rule as GetOpenTime, applied to close times.
    /// </summary>
    public override float GetCloseTime()
    {
        float thisTime = base.GetCloseTime();

        UI_Element[] children = GetAllChildren();

        if (children.Length == 0)
        {
            return thisTime;
        }

        float maxTime = thisTime;
        float currTime;

        foreach (UI_Element child in children)
        {
            currTime = child.GetCloseTime();
            if (currTime > maxTime)
            {
                maxTime = currTime;
            }
        }

        return maxTime;
    }

    /// <summary>
    /// Installed as grid.onReposition in InitHandler; empty unless a subclass overrides it.
    /// </summary>
    protected virtual void OnReposition()
    {
    }

    void Awake()
    {
        // Read once here, so changing grid.animateSmoothly later does not change what Update does.
        smoothTween = grid.animateSmoothly;
    }

    void Update()
    {
        if (smoothTween)
        {
            RepositionInternal();
        }
    }

    /// <summary>
    /// Runs at the end of SetData, AddData and OpenHandler, so the layout and the scroll enable
    /// state follow the current child count.
    /// </summary>
    private void Reset()
    {
        // grid's setting
        switch (limitType)
        {
            case LimitType.ByColumn:
                grid.arrangement = UIGrid.Arrangement.Horizontal;
                grid.maxPerLine = columns;
                break;
            default:
                grid.arrangement = UIGrid.Arrangement.Vertical;
                grid.maxPerLine = rows;
                break;
        }
        Reposition();

        // scrollView's setting
        if (scrollView != null)
        {
            // Recomputed on every Reset, so adding or removing entries can turn scrolling on or
            // off.
            scrollView.enabled = CanScrollEnable;

            // scrollView 비활성화 시 SpringPanel에 의한 위치 보정으로 튀는 현상 방지
            if (!scrollView.enabled)
            {
                UI_Element firstElement = GetFirstElement;
                // 첫 Element로 센터
                if (firstElement != null)
                {
                    CenterOn(firstElement.transform);
                }
                else
                {
                    // Element가 없으면 처음 상태로 리셋
                    scrollView.ResetPosition();
                }
            }
            else
            {
                Recenter();
            }
        }
    }

    /// <summary>
    /// Unlinks the element from this list and from the grid but does not destroy it.
    /// </summary>
    private void RemoveElement(UI_Element element)
    {
        element.parent = null;
        grid.RemoveChild(element.transform);
    }

    private void AddElement(UI_Element element)
    {
        element.parent = this;
        grid.AddChild(element.transform);
    }

    /// <summary>
    /// Unsubscribes itself first, so the handler fires once per close, then unlinks and destroys
    /// the element.
    /// </summary>
    private void RemoveElementOnClose(UI_Element element)
    {
        element.onCloseFinished_ArgElement -= RemoveElementOnClose;
        RemoveElement(element);
        element.DestroySelf();
    }

    /// <summary>
    /// Accepts only an element currently in this list and throws ArgumentException otherwise. The
    /// element leaves the list once its close finishes, not at the moment of this call.
    /// </summary>
    public void CloseElement(UI_Element element)
    {
        UI_Element[] elements = this.CurrentElements;
        foreach (UI_Element e in elements)
        {
            if (element == e)
            {
                element.onCloseFinished_ArgElement += RemoveElementOnClose;
                element.Close();
                return;
            }
        }

        throw new System.ArgumentException("This list does not contains specified element.");
    }

    /// <summary>
    /// Opens the element with an argument of 0. It throws ArgumentException when the element is not
    /// in this list.
    /// </summary>
    public void OpenElement(UI_Element element)
    {
        UI_Element[] elements = this.CurrentElements;
        foreach (UI_Element e in elements)
        {
            if (element == e)
            {
                element.Open(0f);
                return;
            }
        }

        throw new System.ArgumentException("This list does not contains specified element.");
    }

    /// <summary>
    /// Replaces every entry. Each prefab instance needs a component implementing
    /// IDataApplyable&lt;T&gt; and, when scrollView is set, a UIDragScrollView; otherwise the
    /// GetComponent results below are null.
    /// </summary>
    public void SetData<T, U>(T[] dataArray, U listNodePrefab) where U : UI_Element, IDataApplyable<T>
    {
        if (scrollView != null)
        {
            // Scrolls back to the start before old entries vanish, so the panel is not left past
            // the new content.
            scrollView.ResetPosition();
        }

        // clear data
        UI_Element[] oldElements = CurrentElements;
        if (oldElements != null)
        {
            for (int i = 0; i < oldElements.Length; ++i)
            {
                UI_Element element = oldElements[i];
                RemoveElement(element);
                // Destroy waits for the end of the frame, so the entry leaves the grid now and the
                // Init below does not gather it again.
                element.transform.parent = null;
                element.DestroySelf();
            }
        }

        // call initialized function
        Init();

        // regenerate data with given parameter
        for (int i = 0; i < dataArray.Length; ++i)
        {
            T iterData = dataArray[i];

            UnityEngine.GameObject newListElement = UnityEngine.GameObject.Instantiate(listNodePrefab.gameObject);
            UnityEngine.Transform trans = newListElement.transform;
            trans.parent = grid.transform;
            // Position is zeroed; the grid layout in Reset places the entry.
            trans.localPosition = UnityEngine.Vector3.zero;
            // Assigning parent keeps world scale, so the prefab's local scale is restored under
            // the grid.
            trans.localScale = listNodePrefab.transform.localScale;

            if (scrollView != null)
                trans.GetComponent<UIDragScrollView>().scrollView = scrollView;

            // apply data
            IDataApplyable<T> applier = trans.GetComponent(typeof(IDataApplyable<T>)) as IDataApplyable<T>;
            // set data base on iterData
            applier.Data = iterData;

            trans.GetComponent<UI_Element>().Init();
            AddElement(trans.GetComponent<UI_Element>());

            // New entries are left inactive, and Recenter skips inactive entries when choosing
            // where to center.
            trans.gameObject.SetActive(false);
        }

        Reset();
    }


    /// <summary>
    /// Appends entries without clearing existing ones. It returns the U component of each new entry
    /// in data order.
    /// </summary>
    public U[] AddData<T, U>(T[] dataArray, U listNodePrefab)
        where U : UI_Element, IDataApplyable<T>
    {
        System.Collections.Generic.List<U> addedList = new System.Collections.Generic.List<U>();

        if (CurrentElements == null)
        {
            // Falls back to a full SetData and returns every entry, since that is the same as the
            // first fill.
            SetData(dataArray, listNodePrefab);

            // UI_List를 처음 세팅하는 상황과 똑같으므로 SetData와 처리방식을 통일함
            foreach (UI_Element element in CurrentElements)
            {
                addedList.Add(element.GetComponent<U>());
            }

            return addedList.ToArray();
        }


        // regenerate data with given parameter
        for (int i = 0; i < dataArray.Length; ++i)
        {
            T iterData = dataArray[i];

            UnityEngine.GameObject newListElement = UnityEngine.GameObject.Instantiate(listNodePrefab.gameObject);
            UnityEngine.Transform trans = newListElement.transform;
            trans.parent = grid.transform;
            trans.localPosition = UnityEngine.Vector3.zero;
            trans.localScale = listNodePrefab.transform.localScale;

            if (scrollView != null)
                trans.GetComponent<UIDragScrollView>().scrollView = scrollView;

            // apply data
            IDataApplyable<T> applier = trans.GetComponent(typeof(IDataApplyable<T>)) as IDataApplyable<T>;
            // set data base on iterData
            applier.Data = iterData;

            trans.GetComponent<UI_Element>().Init();
            AddElement(trans.GetComponent<UI_Element>());

            trans.gameObject.SetActive(false);

            // U is read from the new instance itself, not from the prefab.
            addedList.Add(trans.GetComponent<U>());
        }

        Reset();

        return addedList.ToArray();
    }

    protected override void InitHandler()
    {
        if (scrollView == null)
        {
            // When scrollView is unassigned, it is looked up among the grid's ancestors.
            scrollView = grid.GetComponentInParent<UIScrollView>();
        }

        // Assigned with =, so it replaces any handler already set on the grid.
        grid.onReposition = OnReposition;

        if (scrollView != null)
        {
            // Removed first, so running InitHandler again (each SetData does) hooks the handlers once.
            scrollView.onDragFinished -= OnDragFinished;
            scrollView.onDragFinished += OnDragFinished;
            // A scroll bar is hooked only when the scroll view can move along its axis.
            if (scrollView.canMoveVertically && scrollView.verticalScrollBar != null)
            {
                scrollView.verticalScrollBar.onDragFinished -= OnDragFinished;
                scrollView.verticalScrollBar.onDragFinished += OnDragFinished;
            }
            if (scrollView.canMoveHorizontally && scrollView.horizontalScrollBar != null)
            {
                scrollView.horizontalScrollBar.onDragFinished -= OnDragFinished;
                scrollView.horizontalScrollBar.onDragFinished += OnDragFinished;
            }
        }
    }

    /// <summary>
    /// Opens every child at once, moves both usable scroll bars back to the start, then runs Reset
    /// to lay out and center.
    /// </summary>
    protected override void OpenHandler()
    {
        foreach (UI_Element element in CurrentElements)
        {
            element.Open(0f);
        }

        if (scrollView != null)
        {
            if (scrollView.canMoveVertically && scrollView.verticalScrollBar != null)
            {
                scrollView.verticalScrollBar.value = 0f;
            }
            if (scrollView.canMoveHorizontally && scrollView.horizontalScrollBar != null)
            {
                scrollView.horizontalScrollBar.value = 0f;
            }
        }

        Reset();
    }

    /// <summary>
    /// Every child closes, then removes and destroys itself through RemoveElementOnClose, which
    /// leaves the list empty.
    /// </summary>
    protected override void CloseHandler()
    {
        foreach (UI_Element element in CurrentElements)
        {
            element.onCloseFinished_ArgElement += RemoveElementOnClose;
            element.Close();
        }
    }

    /// <summary>
    /// This element does nothing of its own on activation, click or hover.
    /// </summary>
    protected override void SetActiveHandler(bool active)
    {
    }

    protected override void OnClickHandler()
    {
    }

    protected override void OnHoverHandler(bool isOver)
    {
    }

}
