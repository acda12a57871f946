using Game;

/// <summary>
/// Fold-out panel of the main menu with the profiles list and the OK, New and Delete buttons.
/// Folding out fills the list from ProfileManager and selects the current player; folding in
/// closes the list and the buttons. The callbacks report the buttons and the list selection.
/// </summary>
public class UI_WindowProfile : UI_Element
{
    public delegate void OnProfileDelegate(string name);

    public UI_ProfilesList profilesList;
    public UI_Button okBtn;
    public UI_Button newBtn;
    public UI_Button deleteBtn;

    public OnProfileDelegate onOkClickedCallback = null;
    public UI_Delegates.VoidDelegate onNewClickedCallback = null;
    public OnProfileDelegate onDeleteClickedCallback = null;
    public OnProfileDelegate onProfileSelectedInListCallback = null;

    bool _isFoldedOut = false;
    string _chosenProfile = string.Empty;

    public bool IsFoldedOut
    {
        get
        {
            return _isFoldedOut;
        }
    }

    public bool IsFoldedIn
    {
        get
        {
            return !_isFoldedOut;
        }
    }

    /// <summary>
    /// The name last selected in the list; empty when nothing is selected.
    /// </summary>
    public string ChosenProfile
    {
        get
        {
            return _chosenProfile;
        }
    }

    public void FoldOut()
    {
        if (_isFoldedOut)
            return;
        _isFoldedOut = true;

        _chosenProfile = string.Empty;
        profilesList.SetObjects();
        profilesList.Open(0);
        okBtn.Open(0);
        newBtn.Open(0);
        deleteBtn.Open(0);

        if (ProfileManager.HasPlayer)
            profilesList.SelectProfile(ProfileManager.CurrentPlayerName);
    }

    public void FoldIn()
    {
        if (!_isFoldedOut)
            return;
        _isFoldedOut = false;

        okBtn.Close();
        newBtn.Close();
        deleteBtn.Close();
        // Closing the list also removes its captions; FoldOut builds them again.
        profilesList.Close();
    }

    public void AddProfile(string name)
    {
        profilesList.AddProfile(name);
    }

    public void SelectProfile(string name)
    {
        profilesList.SelectProfile(name);
    }

    public void DeleteProfile(string name)
    {
        profilesList.DeleteProfile(name);

        if (_chosenProfile == name)
            _chosenProfile = string.Empty;
    }

    /// <summary>
    /// The list keeps its selected caption as it is (UI_ProfilesList.SetActiveHandler).
    /// </summary>
    public void SetButtonsActive(bool active)
    {
        okBtn.SetActive(active);
        newBtn.SetActive(active);
        deleteBtn.SetActive(active);
        profilesList.SetActive(active, false);
    }

    void OnProfileSelected(string name)
    {
        _chosenProfile = name;

        if (onProfileSelectedInListCallback != null)
            onProfileSelectedInListCallback.Invoke(name);
    }

    void OnOkClicked()
    {
        if (onOkClickedCallback != null)
            onOkClickedCallback.Invoke(_chosenProfile);
    }

    void OnNewClicked()
    {
        if (onNewClickedCallback != null)
            onNewClickedCallback.Invoke();
    }

    void OnDeleteClicked()
    {
        // Nothing to delete until a profile is selected.
        if (string.IsNullOrEmpty(_chosenProfile))
            return;

        if (onDeleteClickedCallback != null)
            onDeleteClickedCallback.Invoke(_chosenProfile);
    }

    protected override void InitHandler()
    {
        profilesList.onProfileSelectedCallback = OnProfileSelected;
        okBtn.onClickCallback = OnOkClicked;
        newBtn.onClickCallback = OnNewClicked;
        deleteBtn.onClickCallback = OnDeleteClicked;
    }

    protected override void OpenHandler() { }
    protected override void CloseHandler() { }
    protected override void SetActiveHandler(bool active) { }
    protected override void OnClickHandler() { }
    protected override void OnHoverHandler(bool isOver) { }
}
