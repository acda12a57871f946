using UnityEngine;

/// <summary>
/// Reveals the text of the UILabel on its object a character at a time, at charsPerSecond, with
/// extra pauses after '.', '!', '?' and line breaks; the effect ends fadeInTime after the last
/// character shows. Enabling it starts over; disabling it shows the whole text at once.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class Typewriter : MonoBehaviour {
    public float charsPerSecond = 20f;
    public float fadeInTime = 0f;
    public float delayOnPeriod = 0f;
    public float delayOnNewLine = 0f;

    private UILabel _label;
    private string _fullText = string.Empty;
    private string _shownText = string.Empty;
    private int _shownCount;
    private float _time;
    private float _nextCharTime;
    private bool _active;
    private bool _reset;

    /// <summary>
    /// Restarts revealing the label's current text from its first character on the next frame;
    /// until then the label keeps its whole text.
    /// </summary>
    public void ResetToBeginning() {
        Finish();
        _reset = true;
    }

    /// <summary>
    /// Shows the whole text and stops.
    /// </summary>
    private void Finish() {
        if (_active && _label.text == _shownText) {
            _label.text = _fullText;
        }
        _active = false;
        _reset = false;
    }

    private void Awake() {
        _label = GetComponent<UILabel>();
    }

    private void OnEnable() {
        _reset = true;
    }

    private void OnDisable() {
        Finish();
    }

    private void Update() {
        if (_reset) {
            _reset = false;
            _fullText = _label.text ?? string.Empty;
            _shownText = string.Empty;
            _shownCount = 0;
            _time = 0f;
            _nextCharTime = 0f;
            _active = true;
            _label.text = _shownText;
        }

        if (!_active) {
            return;
        }

        // Someone else has set the label's text; it is left as it is.
        if (_label.text != _shownText) {
            _active = false;
            return;
        }

        _time += Time.deltaTime;
        while (_shownCount < _fullText.Length && _time >= _nextCharTime) {
            char ch = _fullText[_shownCount++];
            _nextCharTime += charsPerSecond > 0f ? 1f / charsPerSecond : 0f;
            switch (ch) {
                case '.':
                case '!':
                case '?':
                    _nextCharTime += delayOnPeriod;
                    break;
                case '\n':
                    _nextCharTime += delayOnNewLine;
                    break;
            }
        }

        if (_shownText.Length != _shownCount) {
            _shownText = _fullText.Substring(0, _shownCount);
            _label.text = _shownText;
        }

        if (_shownCount >= _fullText.Length && _time >= _nextCharTime + fadeInTime) {
            _active = false;
        }
    }
}
