/*
 * Runs a phrase-building screen. SetData parses a phrase into sentence cells, hands the letters
 * the player must place to the letter list, and opens the sentence and the phrase sphere. Each
 * LetterPlaced event, subscribed through Messenger in InitHandler, checks whether the whole
 * sentence is right; if so, it plays the completion animations and calls Complete. The exit button
 * and Esc open a dialog that freezes time and letters until answered, and AutoCompletion can
 * correct every wrong cell by moving letters itself.
 */
using UnityEngine;
using Custom;
using System;
using Game;
using System.Collections.Generic;

public class Screen_Mind : UI_Screen {
	/// <summary>
	/// PredefinedBlock marks characters read inside square brackets; they are flagged predefined
	/// and so left out of the letters given to the player.
	/// </summary>
	[System.Flags]
	private enum ReadOptions {
		None			= 0,
		PredefinedBlock	= 1,
	}

	[Serializable]
	public class AnimationQueue {
		public GameObject target;
		public AnimationClip[] clips;
	}

	public bool uppercaseOnly;
	public UI_LetterList letterList;
	public UI_Sentence sentence;
	public UI_TagCloud phraseSphere;
	public UI_Button exitBtn;
	public GameObject fadeBG;

	[AudioKeySelector("")]
	public string onPhraseCompleteSfxKey = string.Empty;

	public string qExitToMainMenu = "QExitToMainMenu";
	public string qAnswerYes = "QAnswerYes";
	public string qAnswerNo = "QAnswerNo";
	public float sentenceDelay = 2f;
	public float sphereBoomDelay = 1.5f;
	public float sphereBoomLifespan = 2f;

	public AudioClip[] musicClips = new AudioClip[0];
	public string[] mindPhrases = new string[0];
	public AnimationQueue[] animateOnOpen = new AnimationQueue[0];
	public AnimationQueue[] animateOnComplete = new AnimationQueue[0];

	private bool IsLetter(char ch) {
		return !DataBase.IsSymbol(ch) && !DataBase.IsNumber(ch);
	}

	/// <summary>
	/// Reads one cell starting at startIndex, appends it to letterInfos and returns the index after
	/// everything it consumed. A letter, including one after an apostrophe, gets the letter flag
	/// and the current block's predefined flag; every other mark is added as a non-letter and
	/// always predefined. Example: "HI, YO" gives H, I, one cell holding ',' with the following
	/// space, then Y and O; the call for ',' returns 4.
	/// </summary>
	private int ReadEntry(string str, int startIndex, ref List<UI_LetterContainer.CharInfo> letterInfos, ReadOptions options) {
		bool isBlockPredefined = ((options & ReadOptions.PredefinedBlock) == ReadOptions.PredefinedBlock);
		int nextIndex = startIndex;
		char ch = str[nextIndex++];
		if(IsLetter(ch)) {
			letterInfos.Add(new UI_LetterContainer.CharInfo(' ', ch, ' ', true, isBlockPredefined));
			return nextIndex;
		}

		switch(ch) {
		case '-':
			letterInfos.Add(new UI_LetterContainer.CharInfo(' ', ch, ' ', false, true));
			break;
		case ',':
		case '.':
		case ':':
		case ';':
		case '?':
		case '!':
			// Punctuation followed by a space takes that space into the same cell; at the end of
			// the string the mark goes first with a blank after it; anywhere else it stands alone.
			if(nextIndex < str.Length && str[nextIndex] == ' ') {
				letterInfos.Add(new UI_LetterContainer.CharInfo(ch, str[nextIndex], ' ', false, true));
				++nextIndex;
			} else if(nextIndex == str.Length) {
				letterInfos.Add(new UI_LetterContainer.CharInfo(ch, ' ', ' ', false, true));
			} else {
				letterInfos.Add(new UI_LetterContainer.CharInfo(' ', ch, ' ', false, true));
			}
			break;
		case '\'':
			// An apostrophe before a letter joins that letter's cell, which still counts as a
			// placeable letter.
			if(nextIndex < str.Length && IsLetter(str[nextIndex])) {
				letterInfos.Add(new UI_LetterContainer.CharInfo(ch, str[nextIndex], ' ', true, isBlockPredefined));
				++nextIndex;
			} else {
				letterInfos.Add(new UI_LetterContainer.CharInfo(' ', ch, ' ', false, true));
			}
			break;
		// Reads nested entries as predefined up to the closing bracket, then skips the bracket; an
		// unclosed bracket runs to the end of the string. For "AB[C]" only C is predefined.
		case '[':
			while(nextIndex < str.Length && str[nextIndex] != ']') {
				nextIndex = ReadEntry(str, nextIndex, ref letterInfos, options | ReadOptions.PredefinedBlock);
			}
			if(nextIndex < str.Length) {
				nextIndex++;
			}
			break;
		default:
			letterInfos.Add(new UI_LetterContainer.CharInfo(' ', ch, ' ', false, true));
			break;
		}
		return nextIndex;
	}

	/// <summary>
	/// A double-click moves a letter from the list to the first empty sentence cell, or takes a
	/// placed letter out and returns it to its default place; nothing happens when no cell is
	/// empty.
	/// </summary>
	public void OnDoubleClickLetter(UI_Element element) {
		UI_Letter letter = element as UI_Letter;
		if(letter == null) {
			return;
		}

		UI_LetterContainer container = sentence.GetFirstEmptyContainer();
		if(container == null) {
			return;
		}

		if(letter.container == null) {
			letter.ForceDragToContainer(container.gameObject);
		}
		else {
			letter.container.Clean();
			letter.ForceDragToDefaultContainer();
		}

		letterList.Reposition();
	}

	public void SetData(string phrase) {
		if(letterList == null || sentence == null || phraseSphere == null)
			return;

		if(uppercaseOnly)
			phrase = phrase.ToUpper();

		List<UI_LetterContainer.CharInfo> letterInfos = new List<UI_LetterContainer.CharInfo>();

		int currChIndex = 0;
		while(currChIndex < phrase.Length) {
			currChIndex = ReadEntry(phrase, currChIndex, ref letterInfos, ReadOptions.None);
		}

		// Only placeable letters go to the list, in phrase order: "AB[C]" yields "AB".
		string roulette = string.Empty;
		for(int i = 0; i < letterInfos.Count; ++i) {
			if(letterInfos[i].isLetter && !letterInfos[i].isPredefined) {
				roulette += letterInfos[i].ch;
			}
		}

		// The letter list opens at once, while the sentence and the sphere open after
		// sentenceDelay.
		letterList.SetData(roulette);
		letterList.Init();
		letterList.Open(0f);

		sentence.SetData(letterInfos.ToArray());
		sentence.Init();
		sentence.Open(sentenceDelay);

		phraseSphere.SetData(mindPhrases);
		phraseSphere.Init();
		phraseSphere.Open(sentenceDelay);
		foreach(UI_Element uiElement in letterList.CurrentElements) {
			UI_Letter letter = uiElement as UI_Letter;
			letter.onDoubleClick = OnDoubleClickLetter;
		}
	}

	private void OnFinished() {
		Complete();
	}

	private void OnLetterPlaced() {
		// Runs on every placement, but acts only once the whole sentence is correct.
		if(sentence.AllCorrect()) {
			letterList.Close();
			sentence.HideBack();
			bool played = false, completed = false;
			Action finished = () => { if(!completed) { completed = true; OnFinished(); } };
			foreach(AnimationQueue queue in animateOnComplete) {
				int clipsCount = queue.clips.Length;
				if(clipsCount == 0) {
					continue;
				}

				// The first clip of each queue stops the others and reports its end; Complete runs
				// once, when the first of these ends (at once with no queue). The clips after it are
				// queued.
				played = true;
				AnimationExt.Play(queue.target, 0f, AnimationExt.Mode.StopOthers, queue.clips[0], AnimationExt.Direction.Forward, null, finished, GameManager.GameplayTime, GameManager.GameplayDeltaTime);
				for(int i = 1; i < clipsCount; ++i) {
					AnimationExt.Play(queue.target, 0f, AnimationExt.Mode.Queued, queue.clips[i], AnimationExt.Direction.Forward, null, null, GameManager.GameplayTime, GameManager.GameplayDeltaTime);
				}
			}

			// The sphere burst and the sound start before Complete even when no queue had clips.
			phraseSphere.Boom(sphereBoomDelay, sphereBoomLifespan);
			AudioSourceExtended.Play(transform.position, onPhraseCompleteSfxKey);
			if(!played) {
				OnFinished();
			}
		}
	}

	private void SetLettersActive(bool isActive) {
		letterList.SetActive(isActive, true);
		sentence.SetActive(isActive, true);
	}

	private void OnClickExit() {
		GamePause.SetActive(true);//block input

		// The fade, the zero time scale and the disabled exit button and letters are each undone
		// by the No answer; Yes only restores the fade and the time scale before leaving for the
		// main menu.
		fadeBG.SetActive(true);
		Time.timeScale = 0f;
		exitBtn.SetActive(false, true);
		SetLettersActive(false);

		DialogWindowNormal window = GUIManager.GetWindow<DialogWindowNormal>();
		window.SetMessage(qExitToMainMenu, null, null);
		window.SetButton(DialogWindow.ButtonId.Enter, qAnswerYes, (dw) => {
			fadeBG.SetActive(false);
			Time.timeScale = 1f;
			GameManager.OpenMainMenu();
			}, new UI_Button.KeyInfo(new KeyCode[]{KeyCode.Return}, UI_Button.KeyActivateMode.Down));
		window.SetButton(DialogWindow.ButtonId.Esc, qAnswerNo, (dw) => {
			GUIManager.CloseWindow(dw);
			exitBtn.SetActive(true, true);
			SetLettersActive(true);
			GamePause.SetActive(false);
			fadeBG.SetActive(false);
			Time.timeScale = 1f;
			}, new UI_Button.KeyInfo(new KeyCode[]{KeyCode.Escape}, UI_Button.KeyActivateMode.Down));
		window.SetContents(DialogWindow.DialogContents.MESSAGE);
		
		//increase depth
		UIPanel panel = window.GetComponent<UIPanel>();
		// Raised by one so the dialog draws above this screen.
		panel.sortingOrder++;

		//set parent
		window.transform.parent = GUIManager.guiRoot;
		window.transform.localPosition = Vector3.zero;
		window.transform.localScale = Vector3.one;

		// Init runs only after the buttons, contents and parent are set, and both answer buttons
		// are enabled before the dialog opens.
		window.Init();
		window.SetButtonActive(qAnswerYes, true);
		window.SetButtonActive(qAnswerNo, true);
		window.Open(0f);
	}

	public void OnEsc() {
		// Ignored while paused, so Esc with the dialog open reaches the dialog's own No binding
		// rather than opening a second dialog.
		if(!GamePause.IsActive()) {
			OnClickExit();
		}
	}

	protected override void InitHandler() {
		base.InitHandler();
		// LetterPlaced events drive the completion check in OnLetterPlaced.
		Messenger.AddListener(GameEvent.LetterPlaced.ToString(), OnLetterPlaced);
		exitBtn.onClickCallback += OnClickExit;
		fadeBG.SetActive(false);
	}

	protected override void SetActiveHandler(bool active) {
		base.SetActiveHandler(active);
	}

	protected override void OpenHandler() {
		base.OpenHandler();
		exitBtn.Open(0f);
		// Same queue playback as on completion, but with no end callback.
		foreach(AnimationQueue queue in animateOnOpen) {
			int clipsCount = queue.clips.Length;
			if(clipsCount == 0) {
				continue;
			}

			AnimationExt.Play(queue.target, 0f, AnimationExt.Mode.StopOthers, queue.clips[0], AnimationExt.Direction.Forward, null, null, GameManager.GameplayTime, GameManager.GameplayDeltaTime);
			for(int i = 1; i < clipsCount; ++i) {
				AnimationExt.Play(queue.target, 0f, AnimationExt.Mode.Queued, queue.clips[i], AnimationExt.Direction.Forward, null, null, GameManager.GameplayTime, GameManager.GameplayDeltaTime);
			}
		}

		// Music is always stopped; only the first entry of musicClips is played, and nothing plays
		// when the array is empty.
		MusicManager.Instance.Stop();
		if(musicClips != null && musicClips.Length > 0) {
			MusicManager.Instance.Play(new AudioClip[]{musicClips[0]}, true, 0f);
		}
	}

	protected override void CloseHandler() {
		base.CloseHandler();
	}

	public override float GetOpenTime() {
		return base.GetOpenTime();
	}

	public override float GetCloseTime() {
		return base.GetCloseTime();
	}

	protected override void OnClickHandler() {
		base.OnClickHandler();
	}

	protected override void OnClickChild(UI_Element child) {
		base.OnClickChild(child);
	}

	protected override void OnHoverHandler(bool isOver) {
		base.OnHoverHandler(isOver);
	}

	protected override void OnHoverChild(UI_Element child, bool isOver) {
		base.OnHoverChild(child, isOver);
	}

	/// <summary>
	/// Returns the first letter in the list grid that this container accepts, or null.
	/// </summary>
	private UI_Letter GetRightLetter(UI_LetterContainer letterContainer) {
		List<Transform> transforms = letterList.grid.GetChildList();
		foreach(Transform tr in transforms) {		
			UI_Letter letter = tr.GetComponent<UI_Letter>();
			if(letter == null) {
				continue;
			}

			if(letterContainer.IsCorrect(letter)) {
				return letter;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the first sentence cell that is open (neither predefined nor already correct) and
	/// accepts the letter, or null.
	/// </summary>
	private UI_LetterContainer GetRightContainer(UI_Letter letter) {
		List<Transform> transforms = sentence.grid.GetChildList();
		foreach(Transform tr in transforms) {
			UI_LetterContainer letterContainer = tr.GetComponent<UI_LetterContainer>();
			if(letterContainer == null) {
				continue;
			}

			if(letterContainer.IsPredefined() || letterContainer.IsCorrect()) {
				continue;
			}

			if(letterContainer.IsCorrect(letter)) {
				return letterContainer;
			}
		}

		return null;
	}

	/// <summary>
	/// Fixes every open cell in two steps: the wrong letter in it is cleared out and moved to a
	/// cell that wants it, then the right letter is pulled from the list into the emptied cell.
	/// Clearing first keeps the cell free for the right letter.
	/// </summary>
	public void AutoCompletion() {
		foreach(UI_Element element in sentence.CurrentElements) {
			UI_LetterContainer letterContainer = element as UI_LetterContainer;
			if(letterContainer == null) {
				continue;
			}

			if(letterContainer.IsPredefined() || letterContainer.IsCorrect()) {
				continue;
			}

			//I must reposition current incorrect letter
			UI_Letter currLetter = letterContainer.GetLetter();
			if(currLetter != null) {
				letterContainer.Clean();

				UI_LetterContainer rightContainer = GetRightContainer(currLetter);
				if(rightContainer != null) {
					currLetter.ForceDragToContainer(rightContainer.gameObject);
				}
			}

			//I must put right letter
			UI_Letter rightLetter = GetRightLetter(letterContainer);
			if(rightLetter != null) {
				rightLetter.ForceDragToContainer(letterContainer.gameObject);
			}
		}
	}
}
