/// <summary>
/// Window around the chapter and scene list; it opens and closes the list with itself and reports
/// the scene chosen there.
/// </summary>
public class UI_WindowChapters : UI_Element
{
    public UI_SceneList sceneList;
    public UI_SceneList.OnSceneSelectedDelegate onSceneSelectedCallback = null;

    int _currentScene = -1;

    /// <summary>
    /// Global id of the scene last chosen in the list; -1 before any choice.
    /// </summary>
    public int CurrentScene
    {
        get
        {
            return _currentScene;
        }
    }

    void OnSceneSelected(int index)
    {
        _currentScene = index;

        if (onSceneSelectedCallback != null)
            onSceneSelectedCallback.Invoke(index);
    }

    protected override void InitHandler()
    {
        sceneList.onSceneSelectedCallback = OnSceneSelected;
    }

    protected override void OpenHandler()
    {
        sceneList.Open(0);
    }

    protected override void CloseHandler()
    {
        // The list is only closed when it is open: closing an unopened UI_SceneList has no
        // scrollbar to restore.
        if (sceneList.isOpened)
            sceneList.Close();
    }

    protected override void SetActiveHandler(bool active) { }
    protected override void OnClickHandler() { }
    protected override void OnHoverHandler(bool isOver) { }
}
