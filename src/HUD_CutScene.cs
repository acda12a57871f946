/*
 * Plays cut-scene text. The scene manager supplies localisation keys, and each key is typed into a
 * label after textDelay. A timer running for the estimated typing time marks the end of typing.
 * The continue button appears only once both the typing and the current animation part, reported
 * through OnAnimationPartFinished, are done. Pressing it closes the typewriter element, and the
 * close callback loads the next key or, after the last one, plays the finishing clips for the
 * loaded scene. Fast-forward completes the current text at once, and skip stops the typing timer
 * and hands over to the scene manager.
 */
using UnityEngine;
using Custom;
using Game;

public class HUD_CutScene : UI_HUD
{
    private const string WAIT_FOR_TEXT_FINISHED = "WaitForTextFinished";
    private const string WAIT_FOR_TEXT_START = "WaitForTextStart";

    public delegate void OnFastForwardTextDelegate(int index);
    public delegate void OnPlayTextDelegate(int index);

    public OnPlayTextDelegate onPlayTextCallback = null;
    public OnFastForwardTextDelegate onFastForwardTextCallback = null;

    public Typewriter typewriter;
    public UI_Element continueBtn;
    public UI_Element skipBtn;
    public UILabel bigLabel;

    [System.Serializable]
    public class ClipInfo
    {
        [SceneSelector]
        public string[] scenesCondition;
        public AnimationClip clip;
        public float delay;

        public bool Evaluate(string scene)
        {
            // With no conditions a clip plays in every scene; otherwise the loaded scene name must
            // equal one entry exactly.
            if (scenesCondition == null || scenesCondition.Length == 0)
                return true;

            foreach (var scn in scenesCondition)
            {
                if (scn == scene)
                    return true;
            }
            return false;
        }
    }

    [System.Serializable]
    public class AnimInfo
    {
        public Animation anim;
        public ClipInfo[] clips;
    }

    public AnimInfo animOnFinish;

    private UI_Element _twUIElement;

    /// <summary>
    /// Index of the next key to show; it advances when typing finishes, so the SetNextText call
    /// after a continue picks the following key.
    /// </summary>
    private int _textIndex = 0;
    private UILabel _twLabel;
    private bool _typewriterFinished = false;
    private bool _animationPartFinished = false;

    public float textDelay = 1;

    private string[] _textKeys = new string[0];
    private SceneManager_CutScene _sceneManager;

    private int _lastTextIndex = -1;

    public void OnTypewriterFinished()
    {
        _typewriterFinished = true;
        _textIndex += 1;

        // Typing and the animation part may finish in either order; whichever handler runs second
        // shows the button.
        if (!_animationPartFinished)
            return;

        ShowContinueButton();
    }

    public void OnAnimationPartFinished()
    {
        _animationPartFinished = true;

        if (!_typewriterFinished)
            return;

        ShowContinueButton();
    }

    public void ShowContinueButton()
    {
        // Nothing shows once the HUD is closed. The skip button is opened only here, so it first
        // appears with the first continue button.
        if (!isOpened)
            return;

        continueBtn.Open(0);
        continueBtn.SetActive(true, true);

        if (!skipBtn.isOpened)
            skipBtn.Open(0);
    }

    public void ShowTextImmediate()
    {
        // Ignored past the last key, or when the current text is already complete.
        if (_textIndex >= _textKeys.Length)
            return;

        if (_typewriterFinished)
            return;

        // A disabled typewriter means the start delay is still running, so that delay is cancelled
        // and the label opened now.
        if (!typewriter.enabled)
        { 
            Waiter.Stop(this.gameObject, WAIT_FOR_TEXT_START);
            _twUIElement.Open(0);
        }

        if (onFastForwardTextCallback != null) { onFastForwardTextCallback(_textIndex); }

        typewriter.enabled = false;
        _sceneManager.OnFastForward();

        // The typing timer is cancelled, so OnTypewriterFinished runs once for this text and the
        // index advances only once.
        Waiter.Stop(this.gameObject, WAIT_FOR_TEXT_FINISHED);
        OnTypewriterFinished();
    }

    public void OnSkip()
    {
        Waiter.Stop(this.gameObject, WAIT_FOR_TEXT_FINISHED);
        // Clearing both flags makes a later continue button wait for both parts again.
        _typewriterFinished = false;
        _animationPartFinished = false;
        _sceneManager.OnSkip();
    }

    /////

    private void OnTypewriterClose()
    {
        if (SetNextText())
        {
            // Next text starts after textDelay; the scene manager continues at once either way.
            // The typewriter stays off until then, so a fast-forward sees the start as pending.
            typewriter.enabled = false;
            Waiter.Run(this.gameObject, WAIT_FOR_TEXT_START, textDelay, Game.GameManager.Time, Game.GameManager.DeltaTime, null, DelayedText);
        }
        else
        {
            // Every clip whose conditions match the loaded scene is started with its own delay.
            string scene = Application.loadedLevelName;
            foreach (var ci in animOnFinish.clips)
            {
                if (!ci.Evaluate(scene))
                    continue;
                animOnFinish.anim.gameObject.Play(ci.delay, Custom.AnimationExt.Mode.StopOthers, ci.clip, Custom.AnimationExt.Direction.Forward, null, null, Game.GameManager.Time, Game.GameManager.DeltaTime);
            }
        }

        _sceneManager.OnContinue();
    }

    public void OnContinue()
    {
        // Continue acts only while the scene manager reports a pause; the next text is chosen in
        // the typewriter's close callback, not here.
        if (!_sceneManager.IsPaused())
            return;

        _typewriterFinished = false;
        _animationPartFinished = false;

        // The callback is assigned rather than added, so repeated continues keep a single close
        // handler.
        _twUIElement.onCloseFinished = OnTypewriterClose;
        _twUIElement.Close();

        continueBtn.SetActive(false, true);
        continueBtn.Close();
    }

    /////

    private bool SetNextText()
    {
        if (_textIndex >= _textKeys.Length)
            return false;

        _twLabel.SetText(GameManager.MakeKey_UseLoadedSceneAsPrefix( _textKeys[_textIndex]));
        return true;
    }

    private float CalcTypewriterTime()
    {
        // Length over chars per second plus fade time, plus extra per punctuation and newline. 30
        // chars at 15 per second with 0.5 fade and one period gives 2.5 plus delayOnPeriod.
        float time = (_twLabel.text.Length / typewriter.charsPerSecond) + typewriter.fadeInTime;

        foreach (var ch in _twLabel.text)
        {
            switch (ch)
            {
                case '.':
                case '!':
                case '?':
                    time += typewriter.delayOnPeriod;
                    break;
                case '\n':
                    time += typewriter.delayOnNewLine;
                    break;
            }
        }

        return time;
    }

    private void DelayedText()
    {
        _twUIElement.Open(0);
        typewriter.enabled = true;
        // Typing restarts from the first character; its end comes from a timer set to
        // CalcTypewriterTime, not from the typewriter.
        typewriter.ResetToBeginning();
        if (onPlayTextCallback != null) { onPlayTextCallback(_textIndex); }
        Waiter.Run(this.gameObject, WAIT_FOR_TEXT_FINISHED, CalcTypewriterTime(), Game.GameManager.Time, Game.GameManager.DeltaTime, null, OnTypewriterFinished);
    }

	public override void SetState (GameState state, UI_Delegates.VoidDelegate onFinished)
	{
	}

    protected override void InitHandler()
    {
        base.InitHandler();
        if(bigLabel != null)
        {
            // The chapter name key is localised first, then upper-cased in place.
            bigLabel.SetText(Game.GameManager.ChapterNameKey);
            bigLabel.text = bigLabel.text.ToUpper();
        }

        _sceneManager = SceneManager.Instance<SceneManager_CutScene>();
        _twUIElement = typewriter.GetComponent<UI_Element>();
        _twUIElement.Init();
        continueBtn.Init();
        skipBtn.Init();

        _twLabel = typewriter.GetComponent<UILabel>();

        // Keys are read once at init; every OpenHandler call starts again from key 0.
        _textKeys = _sceneManager.textKeys;
    }

    protected override void OpenHandler()
    {
        base.OpenHandler();
        _typewriterFinished = false;
        _animationPartFinished = false;

        _textIndex = 0;
        // With an empty key list no text is scheduled and the buttons are left as they are.
        if(SetNextText())
        {
            typewriter.ResetToBeginning();
            typewriter.enabled = false;
            continueBtn.SetActive(false, true);
            continueBtn.Close();
            skipBtn.Close();
            Waiter.Run(this.gameObject, WAIT_FOR_TEXT_START, textDelay, Game.GameManager.Time, Game.GameManager.DeltaTime, null, DelayedText);
        }
    }

    protected override void CloseHandler()
    {
        base.CloseHandler();
    }

    protected override void SetActiveHandler(bool active)
    {
        base.SetActiveHandler(active);
    }

    protected override void OnClickChild(UI_Element child)
    {
        base.OnClickChild(child);

        // Children are compared by reference with the serialized buttons.
        if(child == continueBtn)
        {
            OnContinue();
        }
        else if(child == skipBtn)
        {
            OnSkip();
        }
    }

    protected override void OnClickHandler()
    {
        base.OnClickHandler();
    }
}
