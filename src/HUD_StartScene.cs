/*
 * Runs the start-scene menu HUD: the play, chapters, settings, exit and profile buttons, the
 * chapter, settings and profile windows, and modal dialogs for entering a name, deleting a
 * profile, confirming a scene and announcing a finished demo. InitHandler hides the windows and
 * caches the animation helper and scene manager. SetState with Menu plays the opening clip, and
 * only when that clip ends does OnMenuOpened wire the click handlers and open the buttons. Every
 * dialog is built the same way: buttons and windows are deactivated, a window from GUIManager is
 * configured, opened, moved to a panel and backed by a faded background. Most dialog handlers undo
 * those steps. Player changes go through ProfileManager, followed by UpdateShownProfileName.
 */
using UnityEngine;
using Game;

public class HUD_StartScene : UI_HUD
{
	//Const
	private const float RESTORE_SETTINGS_DURATION = 0.05f;

	//Texts
	public string enterNameMsgKey = "DlgWnd_EnterYourName";
	public string confirmProfileDeletionMsgKey = "DlgWnd_ConfirmProfileDeletion";
	public string confirmSelectedSceneMsgKey = "DlgWnd_ConfirmSelectedScene";
	public string okBtnTxtKey = "DlgWnd_OK";
	public string confirmBtnTxtKey = "DlgWnd_Confirm";
	public string cancelBtnTxtKey = "DlgWnd_Cancel";
	public string profileWelcomePlayer = "ProfilesWnd_WelcomePlayer";
	public string profileEmptyPlayer = "ProfilesWnd_EmptyPlayer";
	public string demoFinishedMessage = "DlgWnd_DemoIsFinished";

	//Animations
	Custom.AnimationExt _animationExt = null;
	public UnityEngine.Animation animationComponent = null;
	public UnityEngine.AnimationClip animationMenuOpen = null;
	
	//UI
	public UI_ButtonToggle playBtn = null;
	public UI_ButtonToggle chaptersBtn = null;
	public UI_ButtonToggle settingsBtn = null;
	public UI_ButtonToggle exitBtn = null;
	public UI_Button profilesBtn = null;
	
	public UI_WindowChapters chapters = null;
	public Menu_Settings settings = null;
	public UI_WindowProfile profiles = null;

	//Game
	SceneManager_StartScene sceneManager = null;
	
	/// <summary>
	/// Plays the clip at once, forward, stopping other clips, with the clock that matches the HUD's
	/// timeMode; onAnimationEnd runs when the clip ends. A timeMode outside these three cases plays
	/// nothing, so the callback is never called.
	/// </summary>
	void PlayAnimation(UnityEngine.AnimationClip clip, System.Action onAnimationEnd)
	{
		switch( timeMode )
		{
			case TimeMode.Scaled: _animationExt.Play( 0, Custom.AnimationExt.Mode.StopOthers, clip, Custom.AnimationExt.Direction.Forward, null, onAnimationEnd, new Custom.AnimationExt.OnGetTimeDelegate(GameManager.Time), new Custom.AnimationExt.OnGetDeltaTimeDelegate(GameManager.DeltaTime) ); break;
			case TimeMode.Unscaled: _animationExt.Play( 0, Custom.AnimationExt.Mode.StopOthers, clip, Custom.AnimationExt.Direction.Forward, null, onAnimationEnd, new Custom.AnimationExt.OnGetTimeDelegate(GameManager.UnscaledTime), new Custom.AnimationExt.OnGetDeltaTimeDelegate(GameManager.UnscaledDeltaTime) ); break;
			case TimeMode.Gameplay: _animationExt.Play( 0, Custom.AnimationExt.Mode.StopOthers, clip, Custom.AnimationExt.Direction.Forward, null, onAnimationEnd, new Custom.AnimationExt.OnGetTimeDelegate(GameManager.GameplayTime), new Custom.AnimationExt.OnGetDeltaTimeDelegate(GameManager.GameplayDeltaTime) ); break;
		}
	}

	/// <summary>
	/// Guarded by isOpened, so repeated clicks or a delayed waiter call do not open the window
	/// twice.
	/// </summary>
	public void OpenChapters()
	{
		if (chapters.isOpened)
		{
			return;
		}

		chapters.Open(0);
		chapters.SetActive(true, true);
	}
	
	/// <summary>
	/// Also deactivates the toggle, so the button matches the window when the close comes from
	/// another button's handler.
	/// </summary>
	public void CloseChapters()
	{
		if (!chapters.isOpened)
		{
			return;
		}
	
		chapters.Close();
		chapters.SetActive(false, true);

		if (chaptersBtn.IsActivated)
		{
			chaptersBtn.Deactivate();
		}
	}

	public void OpenSettings()
	{
		if (settings.isOpened)
		{
			return;
		}

		settings.Open(0);
		settings.SetActive(true, true);
	}
	
	public void CloseSettings()
	{
		if (!settings.isOpened)
		{
			return;
		}
		
		settings.Close();
		settings.SetActive(false, true);

		if (settingsBtn.IsActivated)
		{
			settingsBtn.Deactivate();
		}
	}

	/// <summary>
	/// Folding the list out closes profilesBtn, and CloseProfiles reopens it, so only one of the
	/// two is shown.
	/// </summary>
	public void OpenProfiles()
	{
		if (profiles.IsFoldedOut)
		{
			return;
		}

		profilesBtn.Close();
		profiles.FoldOut();
	}

	public void CloseProfiles()
	{
		if (profiles.IsFoldedIn)
		{
			return;
		}

		profilesBtn.Open(0);
		profiles.FoldIn();
	}
	
	//HANDLE EVENTS
	public void OnChaptersClicked()
	{
		if (settings.isOpened)
		{
			OnSettingsCancel();
			Waiter.Run(settings.gameObject, "WaitForOpenChapters", RESTORE_SETTINGS_DURATION, new Waiter.OnGetTimeDelegate(GameManager.UnscaledTime), new Waiter.OnGetDeltaTimeDelegate(GameManager.UnscaledDeltaTime), null, OpenChapters, null);
		}
		else
		{
			CloseProfiles();
					
			if (chaptersBtn.IsActivated)
			{
				OpenChapters();
			}
			else
			{
				CloseChapters();
			}
		}
	}

	/// <summary>
	/// Chapters and profiles are closed first, so at most one panel is shown next to settings.
	/// </summary>
	public void OnSettingsClicked()
	{
		CloseChapters();
		CloseProfiles();

		if (settingsBtn.IsActivated)
		{
			OpenSettings();
		}
		else
		{
			CloseSettings();
		}
	}

	/// <summary>
	/// With no current player, the name dialog opens without a cancel button and with playOnOK set,
	/// so submitting a name goes on to play.
	/// </summary>
	public void OnPlayClicked()
	{
		CloseChapters();
		CloseSettings();
		CloseProfiles();
				
		if (ProfileManager.HasPlayer)
		{
			sceneManager.Play();
		}
		else
		{
			ShowEnterNameDialogue(false, false, true);
		}
	}

	/// <summary>
	/// Closes chapters and settings before exiting but leaves the profile list as it is.
	/// </summary>
	public void OnExitClicked()
	{
		CloseChapters();
		CloseSettings();
		sceneManager.Exit();
	}

	/// <summary>
	/// The profile list opens only when at least one player exists. Otherwise the user must create
	/// one in a dialog that cannot be cancelled.
	/// </summary>
	public void OnProfilesClicked()
	{
		if (ProfileManager.Players.Length > 0)
		{
			OpenProfiles();
		}
		else
		{
			ShowEnterNameDialogue(false, false, false);
		}
	}

	void UpdateShownProfileName()
	{
		// Fills the "profile_name" parameter of the greeting with the current name, or with the
		// localized empty-player text when there is no player.
		profilesBtn.GetComponent<LabelsContainer>().SetText(profileWelcomePlayer, new string[]{"profile_name"}, new object[]{ProfileManager.HasPlayer ? ProfileManager.CurrentPlayerName : TextInterface.Get(profileEmptyPlayer)});
		// An open scene list is closed and reopened so it redraws for the new player. The reopen
		// is subscribed once, however often the player changes before the close finishes.
		if (chapters.isOpened)
		{
			chapters.sceneList.onCloseFinished -= ReopenSceneList;
			chapters.sceneList.onCloseFinished += ReopenSceneList;
			chapters.sceneList.Close();
		}
	}

	/// <summary>
	/// Handler for sceneList.onCloseFinished, subscribed in UpdateShownProfileName.
	/// </summary>
	void ReopenSceneList()
	{
		chapters.sceneList.Open();
	}

	/// <summary>
	/// Used from the profile list's New button. An empty name closes the dialog without selecting
	/// anyone. Unlike OnProfileInputOk, it does not call profiles.AddProfile, and it always folds
	/// the list in at the end.
	/// </summary>
	void OnProfileInputOk_ThenFoldIn(DialogWindow dialog)
	{
		if (!string.IsNullOrEmpty(dialog.input.value))
		{
			ProfileManager.SelectPlayer(dialog.input.value);
			UpdateShownProfileName();
		}

		dialog.Close();
		FadeBG(false, dialog, null);
		SetWindowsActive(true);
		SetButtonsActive(true);
		CloseProfiles();
	}
	
	/// <summary>
	/// The name is added to the visible list only while the list is folded out; ProfileManager
	/// selects it either way.
	/// </summary>
	void OnProfileInputOk(DialogWindow dialog)
	{
		if (!string.IsNullOrEmpty(dialog.input.value))
		{
			if (profiles.IsFoldedOut)
			{
				profiles.AddProfile(dialog.input.value);
				profiles.SelectProfile(dialog.input.value);
			}

			ProfileManager.SelectPlayer(dialog.input.value);
			UpdateShownProfileName();
		}

		dialog.Close();
		FadeBG(false, dialog, null);
		SetWindowsActive(true);
		SetButtonsActive(true);
	}

	/// <summary>
	/// Reverses what the dialog's opening did: closes it, fades the background out and reactivates
	/// windows and buttons.
	/// </summary>
	void OnProfileInputCancel(DialogWindow dialog)
	{
		dialog.Close();
		FadeBG(false, dialog, null);
		SetWindowsActive(true);
		SetButtonsActive(true);
	}

	/// <summary>
	/// Empty input returns early and leaves the dialog open. Otherwise the normal OK path runs,
	/// then OnPlayClicked, which plays if ProfileManager now reports a player.
	/// </summary>
	void OnProfileInputPlay(DialogWindow dialog)
	{
		if (string.IsNullOrEmpty(dialog.input.value))
		{
			return;
		}

		OnProfileInputOk(dialog);
		OnPlayClicked();
	}
	
	/// <summary>
	/// '_' , '-' and digits are accepted before the symbol check, so they survive even if IsSymbol
	/// reports them. Any other character IsSymbol reports becomes '\0', and everything else is
	/// kept. Example: '_' stays '_'.
	/// </summary>
	public char OnValidateInput(DialogWindow dialog, string text, int charIndex, char addedChar)
	{
		if (addedChar == '_' || addedChar == '-')
		{
			return addedChar;
		}
		if (DataBase.IsNumber(addedChar))
		{
			return addedChar;
		}
		if (DataBase.IsSymbol(addedChar))
		{
			return '\0';
		}
		return addedChar;
	}
	
	/// <summary>
	/// OK is enabled only for a non-empty name that no player has yet. Typing an existing name
	/// disables it, which keeps duplicate profiles out.
	/// </summary>
	public void OnChangeInput(DialogWindow dialog)
	{		
		string curText = dialog.input.value;
		if (string.IsNullOrEmpty(curText) || ProfileManager.PlayerExists(curText))
		{
			dialog.SetButtonActive(okBtnTxtKey, false);
		}
		else
		{
			dialog.SetButtonActive(okBtnTxtKey, true);
		}		
	}

	/// <summary>
	/// cancelAvailable chooses the two-button layout (Enter plus Esc) or a single Middle button.
	/// foldInProfilesAfterSubmit takes precedence over playOnOK when choosing the OK handler.
	/// Return triggers OK, and Escape triggers cancel.
	/// </summary>
	public void ShowEnterNameDialogue(bool cancelAvailable, bool foldInProfilesAfterSubmit, bool playOnOK)
	{
		SetButtonsActive(false);
		SetWindowsActive(false);

		var dialog = GUIManager.GetWindow<DialogWindowNormal>();
		dialog.SetMessage(enterNameMsgKey);
		dialog.SetInput(string.Empty, null, OnChangeInput, OnValidateInput);

		if (cancelAvailable)
		{
			if (foldInProfilesAfterSubmit)
			{
				dialog.SetButton(DialogWindow.ButtonId.Enter, okBtnTxtKey, OnProfileInputOk_ThenFoldIn, new UI_Button.KeyInfo(new KeyCode[] { KeyCode.Return }, UI_Button.KeyActivateMode.Down));
			}
			else
			{
				if (!playOnOK)
				{
					dialog.SetButton(DialogWindow.ButtonId.Enter, okBtnTxtKey, OnProfileInputOk, new UI_Button.KeyInfo(new KeyCode[] { KeyCode.Return }, UI_Button.KeyActivateMode.Down));
				}
				else
				{
					dialog.SetButton(DialogWindow.ButtonId.Enter, okBtnTxtKey, OnProfileInputPlay, new UI_Button.KeyInfo(new KeyCode[] { KeyCode.Return }, UI_Button.KeyActivateMode.Down));
				}
			}
			
			dialog.SetButton(DialogWindow.ButtonId.Esc, cancelBtnTxtKey, OnProfileInputCancel, new UI_Button.KeyInfo(new KeyCode[] { KeyCode.Escape }, UI_Button.KeyActivateMode.Down));
			dialog.SetContents(DialogWindow.DialogContents.INPUTDIALOG);
		}
		else
		{
			if (foldInProfilesAfterSubmit)
			{
				dialog.SetButton(DialogWindow.ButtonId.Middle, okBtnTxtKey, OnProfileInputOk_ThenFoldIn, new UI_Button.KeyInfo(new KeyCode[] { KeyCode.Return }, UI_Button.KeyActivateMode.Down));
			}
			else
			{
				if (!playOnOK)
				{
					dialog.SetButton(DialogWindow.ButtonId.Middle, okBtnTxtKey, OnProfileInputOk, new UI_Button.KeyInfo(new KeyCode[] { KeyCode.Return }, UI_Button.KeyActivateMode.Down));
				}
				else
				{
					dialog.SetButton(DialogWindow.ButtonId.Middle, okBtnTxtKey, OnProfileInputPlay, new UI_Button.KeyInfo(new KeyCode[] { KeyCode.Return }, UI_Button.KeyActivateMode.Down));
				}
			}
			dialog.SetContents(DialogWindow.DialogContents.INPUTDIALOG_SINGLE_BTN);
		}
		
		dialog.Init();
		// OK starts disabled; OnChangeInput enables it once the input holds a valid new name.
		dialog.SetButtonActive(okBtnTxtKey, false);
		
		if (cancelAvailable)
		{
			dialog.SetButtonActive(cancelBtnTxtKey, true);
		}
		
		dialog.Open(0);		
		// Scale and position are reset after ToPanel, so the dialog sits at unit scale at the
		// panel's origin. FadeBG is passed that panel.
		Transform panel = ToPanel(dialog);
		dialog.transform.localScale = new Vector3(1f, 1f, 1f);
		dialog.transform.localPosition = new Vector3(0f, 0f, 0f);
		FadeBG(true, dialog, panel);
	}

	public void OnNewProfile()
	{
		ShowEnterNameDialogue(true, true, false);	
	}

	/// <summary>
	/// Uses profiles.ChosenProfile rather than the name argument, and does nothing when that
	/// profile is already the current player.
	/// </summary>
	public void OnProfileSelectedInList(string name)
	{
		if (ProfileManager.HasPlayer && ProfileManager.CurrentPlayerName.Equals(profiles.ChosenProfile))
		{
			return;
		}

		ProfileManager.SelectPlayer(profiles.ChosenProfile);
		UpdateShownProfileName();
	}
	
	/// <summary>
	/// The name argument is unused; the list just folds in.
	/// </summary>
	public void OnProfilesOk(string name)
	{
		CloseProfiles();
	}

	void OnProfileDeletionOk(DialogWindow dialog)
	{		
		// Removes the chosen profile from ProfileManager and from the list. Then the last
		// remaining player becomes current; with none left, a non-cancellable name dialog opens,
		// which deactivates the buttons and windows again. Chapters close in both cases.
		ProfileManager.RemovePlayer(profiles.ChosenProfile);
		dialog.Close();
		FadeBG(false, dialog, null);	
		SetWindowsActive(true);
		SetButtonsActive(true);
		profiles.DeleteProfile(profiles.ChosenProfile);

		PlayerInfo[] players = ProfileManager.Players;
		int len = players.Length;
		if (len > 0)
		{
			string newName = players[len - 1].name;
			profiles.SelectProfile(newName);
			ProfileManager.SelectPlayer(newName);
			SetButtonsActive(true);
		}
		else
		{
			ShowEnterNameDialogue(false, false, false);
		}

		CloseChapters();
	}
	
	void OnProfileDeletionCancel(DialogWindow dialog)
	{
		dialog.Close();
		FadeBG(false, dialog, null);
		SetWindowsActive(true);
		SetButtonsActive(true);
	}

	/// <summary>
	/// The message shows name, but confirming deletes profiles.ChosenProfile.
	/// </summary>
	public void OnDeleteProfile(string name)
	{			
		SetButtonsActive(false);
		SetWindowsActive(false);

		var dialog = GUIManager.GetWindow<DialogWindowNormal>();
		dialog.SetMessage(confirmProfileDeletionMsgKey, new string[] { "profile_name" }, new object[] { name });

		dialog.SetButton(DialogWindow.ButtonId.Enter, okBtnTxtKey, OnProfileDeletionOk, new UI_Button.KeyInfo(new KeyCode[] { KeyCode.Return }, UI_Button.KeyActivateMode.Down));
		dialog.SetButton(DialogWindow.ButtonId.Esc, cancelBtnTxtKey, OnProfileDeletionCancel, new UI_Button.KeyInfo(new KeyCode[] { KeyCode.Escape }, UI_Button.KeyActivateMode.Down));
		dialog.SetContents(DialogWindow.DialogContents.MESSAGE);
		
		dialog.Init();
		dialog.SetButtonActive(okBtnTxtKey, true);
		dialog.SetButtonActive(cancelBtnTxtKey, true);
		dialog.Open(0);		
		Transform panel = ToPanel(dialog);
		dialog.transform.localScale = new Vector3(1f, 1f, 1f);
		dialog.transform.localPosition = new Vector3(0f, 0f, 0f);
		FadeBG(true, dialog, panel);
	}

	/// <summary>
	/// Runs when the menu-open clip ends. Button callbacks are added with +=, while window
	/// callbacks are assigned and so replace any earlier handler.
	/// </summary>
	void OnMenuOpened()
	{
		//Register events
		playBtn.onClickCallback += OnPlayClicked;
		chaptersBtn.onClickCallback += OnChaptersClicked;
		settingsBtn.onClickCallback += OnSettingsClicked;
		exitBtn.onClickCallback += OnExitClicked;
		profilesBtn.onClickCallback += OnProfilesClicked;
		
		chapters.onSceneSelectedCallback = OnSceneSelected;
		settings.onClickOkCallback = OnSettingsOk;
		settings.onClickCancelCallback = OnSettingsCancel;
		profiles.onOkClickedCallback =  OnProfilesOk;
		profiles.onNewClickedCallback = OnNewProfile;
		profiles.onDeleteClickedCallback = OnDeleteProfile;
		profiles.onProfileSelectedInListCallback = OnProfileSelectedInList;

		//Open visible windows
		profiles.Open();
		
		//Open HUD buttons
		playBtn.Open();
		chaptersBtn.Open();
		settingsBtn.Open();
		exitBtn.Open();
		profilesBtn.Open();
		SetButtonsActive(true);

		//Show demo finished
		if (GameManager.IsDemo)
		{
			// Shown once the finished count reaches the number of ordered scenes, e.g. 5 finished
			// of 5.
			if (ProfileManager.FinishedScenes >= GameManager.ScenesOrdered.Length)
			{
				ShowDemoFinishedDialogue();
			}
		}
	}
	
	void PlayScene(int index)
	{
		sceneManager.Play(index);
	}

	//SET ELEMENTS
	void SetButtonsActive(bool isActive)
	{
		playBtn.SetActive(isActive);
		chaptersBtn.SetActive(isActive && ProfileManager.HasPlayer);
		settingsBtn.SetActive(isActive);
		exitBtn.SetActive(isActive);
		if (profiles.IsFoldedIn)
		{
			profilesBtn.SetActive(isActive);
		}
		profiles.SetButtonsActive(isActive);
	}
	
	/// <summary>
	/// Only windows whose active state differs from isActive are changed; profiles is passed false
	/// as its second argument.
	/// </summary>
	void SetWindowsActive(bool isActive)
	{
		if (isActive != chapters.IsActive())
		{
			chapters.SetActive(isActive);
		}
		if (isActive != settings.IsActive())
		{
			settings.SetActive(isActive);
		}
		if (isActive != profiles.IsActive())
		{
			profiles.SetActive(isActive, false);
		}
	}

	//CHAPTER SELECTION
	void OnSceneSelectionOk(DialogWindow dialog)
	{
		PlayScene(chapters.CurrentScene);
		dialog.Close();
		FadeBG(false, dialog, null);
	}

	void OnSceneSelectionCancel(DialogWindow dialog)
	{
		dialog.Close();
		FadeBG(false, dialog, null);
		SetWindowsActive(true);
		SetButtonsActive(true);
	}

	/// <summary>
	/// index picks the name shown in the message, while OnSceneSelectionOk plays
	/// chapters.CurrentScene.
	/// </summary>
	void OnSceneSelected(int index)
	{
		SetButtonsActive(false);
		SetWindowsActive(false);

		var dialog = GUIManager.GetWindow<DialogWindowNormal>();
		dialog.SetMessage(confirmSelectedSceneMsgKey, new string[] { "level_name" }, new object[] { TextInterface.Get(GameManager.ScenesOrdered[index].VisibleNameKey) });

		dialog.SetButton(DialogWindow.ButtonId.Enter, okBtnTxtKey, OnSceneSelectionOk, new UI_Button.KeyInfo(new KeyCode[] { KeyCode.Return }, UI_Button.KeyActivateMode.Down));
		dialog.SetButton(DialogWindow.ButtonId.Esc, cancelBtnTxtKey, OnSceneSelectionCancel, new UI_Button.KeyInfo(new KeyCode[] { KeyCode.Escape }, UI_Button.KeyActivateMode.Down));
		dialog.SetContents(DialogWindow.DialogContents.MESSAGE);
		
		dialog.Init();
		dialog.SetButtonActive(okBtnTxtKey, true);
		dialog.SetButtonActive(cancelBtnTxtKey, true);
		dialog.Open(0);		
		Transform panel = ToPanel(dialog);
		dialog.transform.localScale = new Vector3(1f, 1f, 1f);
		dialog.transform.localPosition = new Vector3(0f, 0f, 0f);
		FadeBG(true, dialog, panel);
	}

	/// <summary>
	/// Deactivates settings and resets the toggle without calling settings.Close.
	/// </summary>
	void OnSettingsOk()
	{
		settings.SetActive(false);
		if (settingsBtn.IsActivated)
		{
			settingsBtn.Deactivate();
		}
	}
	
	/// <summary>
	/// CloseSettings runs after RESTORE_SETTINGS_DURATION of unscaled time through a waiter on the
	/// settings object. Its isOpened guard makes it do nothing if settings are already closed.
	/// </summary>
	void OnSettingsCancel()
	{
		Waiter.Run(settings.gameObject, "WaitForClose", RESTORE_SETTINGS_DURATION, new Waiter.OnGetTimeDelegate(GameManager.UnscaledTime), new Waiter.OnGetDeltaTimeDelegate(GameManager.UnscaledDeltaTime), null, CloseSettings, null);
	}

	//DEMO THINGS
	void OnDemoFinishedOk(DialogWindow dialog)
	{
		dialog.Close();
		FadeBG(false, dialog, null);	
		SetWindowsActive(true);
		SetButtonsActive(true);
	}

	/// <summary>
	/// Uses the big dialog window with a single Middle OK button; OK restores the windows and
	/// buttons.
	/// </summary>
	void ShowDemoFinishedDialogue()
	{
		SetButtonsActive(false);
		SetWindowsActive(false);

		var dialog = GUIManager.GetWindow<DialogWindowBig>();
		dialog.SetMessage(demoFinishedMessage);
		dialog.SetButton(DialogWindow.ButtonId.Middle, okBtnTxtKey, OnDemoFinishedOk, new UI_Button.KeyInfo(new KeyCode[] { KeyCode.Return }, UI_Button.KeyActivateMode.Down));
		dialog.SetContents(DialogWindow.DialogContents.MESSAGE_SINGLE_BTN);
		
		dialog.Init();
		dialog.SetButtonActive(okBtnTxtKey, true);
		dialog.Open(0);		
		Transform panel = ToPanel(dialog);
		dialog.transform.localScale = new Vector3(1f, 1f, 1f);
		dialog.transform.localPosition = new Vector3(0f, 0f, 0f);
		FadeBG(true, dialog, panel);
	}

	//STANDARD EVENTS
	protected override void InitHandler()
	{
		// The windows are hidden by deactivating their GameObjects. The four main buttons get
		// alpha 1, and profilesBtn keeps its own.
		base.InitHandler();

		if (animationComponent != null)
		{
			_animationExt = Custom.AnimationExt.Get(animationComponent.gameObject);
		}
		sceneManager = SceneManager.Instance<SceneManager_StartScene>();

		//Hide elements
		chapters.gameObject.SetActive(false);
		settings.gameObject.SetActive(false);
		profiles.gameObject.SetActive(false);
		UpdateShownProfileName();

		playBtn.SetAlpha(1);
		chaptersBtn.SetAlpha(1);
		settingsBtn.SetAlpha(1);
		exitBtn.SetAlpha(1);
	}

	protected override void OpenHandler()
	{
		base.OpenHandler();
	}

	/// <summary>
	/// Logo needs no HUD work. Menu plays the opening clip, and the controls are wired only in
	/// OnMenuOpened, after the clip.
	/// </summary>
	public override void SetState(GameState state, UI_Delegates.VoidDelegate onFinished)
	{
		base.SetState(state, onFinished);

		switch (state)
		{
			case GameState.Logo: break;
			case GameState.Menu: PlayAnimation(animationMenuOpen, new System.Action( OnMenuOpened )); break;
		}
	}
}
