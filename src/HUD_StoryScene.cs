/*
 * Runs the story-scene HUD. On open it hides the continue button and plays every configured clip
 * whose scene condition matches the current scene. It also holds back the typewriter text until
 * the largest matching typewriterDelay has passed. InitHandler fills the upper-cased chapter title
 * and the story text, OnSkip disables the typewriter and OnContinue ends the scene through the
 * story scene manager. SetState is overridden with an empty body, so no base state handling runs.
 */
using UnityEngine;
using Game;

public class HUD_StoryScene : UI_HUD
{
    [System.Serializable]
    public class ClipInfo
    {
        [SceneSelector]
        public string[] scenesCondition = null;
        public float typewriterDelay = 0;
        public AnimationClip clip = null;
        public float delay = 0;


        /// <summary>
        /// A null or empty condition list matches every scene; otherwise an exact string match is
        /// needed. Example: {"A","B"} with "B" gives true, and with "C" gives false.
        /// </summary>
        public bool Evaluate(string scene)
        {
            if (scenesCondition == null || scenesCondition.Length == 0)
            {
                return true;
            }
            else
            {
                foreach (var condition in scenesCondition)
                {
                    if (condition == scene)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }

    [System.Serializable]
    public class AnimInfo
    {
        public UnityEngine.Animation anim = null;
        public ClipInfo[] clips = null;
    }

    public AnimInfo[] delayedAnimations = new AnimInfo[0];
	/// <summary>
	/// Raised in OpenHandler to the largest typewriterDelay of any matching clip and never lowered,
	/// so a value from an earlier open carries over.
	/// </summary>
	public float typewriterDelay = 0;
	public Typewriter typewriter = null;

    public UI_Element continueBtn = null;

    public UILabel bigLabel = null;

    /// <summary>
    /// Ignored while the HUD is closed, so a late call cannot show the button.
    /// </summary>
    public void ShowContinueButton()
    {
        if (!isOpened)
        {
            return;
        }
        continueBtn.Open();
    }

    public void OnSkip()
    {
        typewriter.enabled = false;
    }

    public void OnContinue()
    {
        SceneManager.Instance<SceneManager_StoryScene>().EndScene();
    }

    public void ActivateTypewriter() 
    {
        typewriter.gameObject.SetActive(true);
        typewriter.enabled = true;
        typewriter.ResetToBeginning();
    }

    //STANDARD EVENTS
    public override void SetState(GameState state, UI_Delegates.VoidDelegate onFinished)
	{
	}

    protected override void InitHandler()
    {
        base.InitHandler();

        continueBtn.Init();

        if (bigLabel != null)
        {
            bigLabel.SetText(GameManager.ChapterNameKey);
            // The localized chapter name is set first, then upper-cased in place on the label.
            bigLabel.text = bigLabel.text.ToUpper();
        }

        typewriter.GetComponent<UILabel>().SetText(GameManager.StoryKey);
    }

    protected override void OpenHandler()
    {
        base.OpenHandler();

        //Hide controls
        continueBtn.Close();

        //Animations
        string scene = GameManager.SceneName;
        foreach (var anim in delayedAnimations)
        {
            // Each matching clip plays on its anim's GameObject after its own delay, on scaled
            // game time, stopping other clips there.
            foreach (var clip in anim.clips)
            {
                if (!clip.Evaluate(scene))
                {
                    continue;
                }

                if (typewriterDelay < clip.typewriterDelay)
                {
                    typewriterDelay = clip.typewriterDelay;
                }

                Custom.AnimationExt.Play(anim.anim.gameObject, clip.delay, Custom.AnimationExt.Mode.StopOthers, clip.clip, Custom.AnimationExt.Direction.Forward, null, null, new Custom.AnimationExt.OnGetTimeDelegate(GameManager.Time), new Custom.AnimationExt.OnGetDeltaTimeDelegate(GameManager.DeltaTime));
            }
        }

        //Wait
        if (typewriterDelay > 0)
        {
            typewriter.gameObject.SetActive(false);
            typewriter.enabled = false;
            Waiter.Run(gameObject, "WaitForTypewriterDelay", typewriterDelay, new Waiter.OnGetTimeDelegate(GameManager.Time), new Waiter.OnGetDeltaTimeDelegate(GameManager.DeltaTime), null, ActivateTypewriter, null);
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
    }

    protected override void OnClickHandler()
    {
        base.OnClickHandler();     
    }
}
