using System;
using UnityEngine;

/// <summary>
/// Modal dialog: a localized message, an optional input field and up to three buttons (Enter,
/// Middle, Esc), each with a caption key, a click callback that gets the dialog, and keys. Configure
/// it, then Init and Open it. Buttons are addressed later by their caption key.
/// </summary>
public class DialogWindow : UI_Window {
    public enum ButtonId {
        Enter,
        Middle,
        Esc
    }

    /// <summary>
    /// MESSAGE shows the message with Enter and Esc; the INPUTDIALOG kinds add the input field;
    /// the SINGLE_BTN kinds show only the Middle button.
    /// </summary>
    public enum DialogContents {
        MESSAGE,
        MESSAGE_SINGLE_BTN,
        INPUTDIALOG,
        INPUTDIALOG_SINGLE_BTN
    }

    public UILabel message = null;
    public UIInput input = null;
    public UI_Button enterButton = null;
    public UI_Button middleButton = null;
    public UI_Button escButton = null;

    private readonly string[] _buttonKeys = new string[3];
    private readonly Action<DialogWindow>[] _onClick = new Action<DialogWindow>[3];
    private Action<DialogWindow> _onChangeInput = null;
    private Func<DialogWindow, string, int, char, char> _onValidateInput = null;
    private string _lastInput = string.Empty;

    public void SetMessage(string key, string[] tags = null, object[] args = null) {
        message.SetText(key, tags, args);
    }

    /// <summary>
    /// Typed characters go through onValidate (text so far, index, character), where '\0' drops
    /// the character; onChange then runs for every change of the text. defaultTextKey, if given,
    /// shows in the empty field until typing starts.
    /// </summary>
    public void SetInput(string initial, string defaultTextKey, Action<DialogWindow> onChange, Func<DialogWindow, string, int, char, char> onValidate) {
        _onChangeInput = onChange;
        _onValidateInput = onValidate;
        input.value = initial;
        _lastInput = input.value;
        if (string.IsNullOrEmpty(initial) && !string.IsNullOrEmpty(defaultTextKey) && input.label != null) {
            input.label.text = TextInterface.Get(defaultTextKey);
        }
    }

    public void SetButton(ButtonId id, string textKey, Action<DialogWindow> onClick, UI_Button.KeyInfo keys) {
        UI_Button button = GetButton(id);
        _buttonKeys[(int)id] = textKey;
        _onClick[(int)id] = onClick;

        button.triggerKeys = keys;
        button.onClickCallback = () => OnButtonClick(id);
        UILabel caption = button.GetComponentInChildren<UILabel>(true);
        if (caption != null) {
            caption.SetText(textKey);
        }
    }

    /// <summary>
    /// The button given as 0 (Enter), 1 (Middle) or 2 (Esc).
    /// </summary>
    public void SetButton(int id, string textKey, Action<DialogWindow> onClick, UI_Button.KeyInfo keys) {
        SetButton((ButtonId)id, textKey, onClick, keys);
    }

    public void SetButtonActive(string textKey, bool active) {
        for (int i = 0; i < _buttonKeys.Length; ++i) {
            if (_buttonKeys[i] == textKey) {
                GetButton((ButtonId)i).SetActive(active);
            }
        }
    }

    /// <summary>
    /// Shows only the parts of the given kind; call it before Init.
    /// </summary>
    public void SetContents(DialogContents contents) {
        bool withInput = contents == DialogContents.INPUTDIALOG || contents == DialogContents.INPUTDIALOG_SINGLE_BTN;
        bool singleButton = contents == DialogContents.MESSAGE_SINGLE_BTN || contents == DialogContents.INPUTDIALOG_SINGLE_BTN;

        Show(input, withInput);
        Show(enterButton, !singleButton);
        Show(escButton, !singleButton);
        Show(middleButton, singleButton);
    }

    private static void Show(Component part, bool show) {
        if (part != null) {
            part.gameObject.SetActive(show);
        }
    }

    private UI_Button GetButton(ButtonId id) {
        switch (id) {
            case ButtonId.Enter: return enterButton;
            case ButtonId.Middle: return middleButton;
            default: return escButton;
        }
    }

    private void OnButtonClick(ButtonId id) {
        Action<DialogWindow> onClick = _onClick[(int)id];
        if (onClick != null) {
            onClick(this);
        }
    }

    private void Update() {
        if (input == null || !input.gameObject.activeInHierarchy || input.value == _lastInput) {
            return;
        }

        string text = input.value;
        // Characters added at the end pass the validation one by one.
        if (_onValidateInput != null && text.StartsWith(_lastInput)) {
            string validated = _lastInput;
            for (int i = _lastInput.Length; i < text.Length; ++i) {
                char ch = _onValidateInput(this, validated, validated.Length, text[i]);
                if (ch != '\0') {
                    validated += ch;
                }
            }
            if (validated != text) {
                input.value = validated;
                text = validated;
            }
        }

        if (text == _lastInput) {
            return;
        }
        _lastInput = text;
        if (_onChangeInput != null) {
            _onChangeInput(this);
        }
    }

    /// <summary>
    /// The buttons shown open with the dialog, and the input field takes the keyboard.
    /// </summary>
    protected override void OpenHandler() {
        base.OpenHandler();
        OpenChildren();
        if (input != null && input.gameObject.activeSelf) {
            input.gameObject.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
        }
    }

    protected override void CloseHandler() {
        base.CloseHandler();
        CloseChildren();
    }
}
