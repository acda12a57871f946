/*
 * Watch that shows a time noticement while a time transition is active. It listens for
 * TM_TimeTransition and, while the transition runs, forces the hover state on and ignores player
 * input. It then hides the noticement hideAfterTimeTransitionDelay seconds after the transition
 * ends.
 */
using Game;
using UsefulBase;

public class WatchScript_PastChanging : WatchScript {
    public float timeNoticementDelay = 0.3F;
    public string defaultQuestName = "Default";
    public float hideAfterTimeTransitionDelay = 2F;
    public UI_TimeNoticement timeNoticement;

    private bool _focused = false;
    private bool _blocked = false;

    private void DelayedHideNoticement() {
        _focused = false;
        OnHover(false);
    }

    public void OnTimeTransitionMode(bool activate) {
        if (activate) {
            // _focused is set only after OnHover(true), and DelayedHideNoticement clears it before
            // OnHover(false).
            _blocked = false;
            OnHover(true);
            _focused = true;
        } else {
            Waiter.Run(gameObject, "DelayedHideNoticement", hideAfterTimeTransitionDelay, GameManager.Time, GameManager.DeltaTime, null, DelayedHideNoticement, null);
        }
    } 

    protected override void InitHandler() {
        base.InitHandler();
        // Syncs with a transition that is already running before subscribing to later changes.
        OnTimeTransitionMode(TM_Timer.self.onTransition);
        Messenger.AddListener<bool>(TM_Event.TM_TimeTransition.ToString(), OnTimeTransitionMode);
    }

    protected override void OpenHandler() {
        base.OpenHandler();
        // Opening sets _blocked, so the hover handler leaves the noticement alone until a
        // transition starts.
        _blocked = true;
    }

    protected override void CloseHandler() {
        base.CloseHandler();
    }

    protected override void SetActiveHandler(bool active) {
        base.SetActiveHandler(active);
    }

    protected override void OnClickHandler() {
        base.OnClickHandler();
    }

    protected override void OnHoverHandler(bool isOver) {
        base.OnHoverHandler(isOver);

        if (_blocked) { return; }


        if (_lastIsOver) {
            timeNoticement.Open(timeNoticementDelay);
        } else {
            timeNoticement.Close();
        }
    }

    /// <summary>
    /// Skips the base checks: input is refused only while a transition holds the focus.
    /// </summary>
    public override bool CanListenOnHover() {
        return ! _focused;
    }

    public override bool CanListenOnClick() {
        return ! _focused;
    }
}
