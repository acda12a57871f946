/// <summary>
/// One slot of the phrase. Predefined and non-letter slots get a fixed letter from UI_Sentence;
/// the others wait for a letter from the pool. Every placement is announced with
/// GameEvent.LetterPlaced, which Screen_Mind uses to check the phrase.
/// </summary>
public class UI_LetterContainer : UI_ElementSimple, IDataApplyable<UI_LetterContainer.CharInfo>
{
    /// <summary>
    /// The expected character ch; left and right are shown beside it, e.g. an apostrophe or a
    /// punctuation mark.
    /// </summary>
    public class CharInfo
    {
        public char left;
        public char ch;
        public char right;
        public bool isLetter;
        public bool isPredefined;

        public CharInfo(char left, char ch, char right, bool isLetter, bool isPredefined)
        {
            this.left = left;
            this.ch = ch;
            this.right = right;
            this.isLetter = isLetter;
            this.isPredefined = isPredefined;
        }
    }

    public enum State
    {
        BackHide,
    }

    public UILabel leftLabel;
    public UILabel rightLabel;
    public UnityEngine.GameObject back;

    private CharInfo data;
    private UI_Letter letter;

    public CharInfo Data
    {
        get { return data; }
        set
        {
            data = value;
            leftLabel.text = value.left.ToString();
            rightLabel.text = value.right.ToString();
        }
    }

    public CharInfo GetData()
    {
        return data;
    }

    public UI_Letter GetLetter()
    {
        return letter;
    }

    public bool IsEmpty()
    {
        return letter == null;
    }

    public bool IsPredefined()
    {
        return data.isPredefined;
    }

    /// <summary>
    /// True when the held letter is the expected one; fixed and non-letter slots always count as
    /// correct.
    /// </summary>
    public bool IsCorrect()
    {
        return data.isPredefined || !data.isLetter || IsCorrect(letter);
    }

    /// <summary>
    /// Would this letter fit here.
    /// </summary>
    public bool IsCorrect(UI_Letter letter)
    {
        return letter != null && letter.Data == data.ch;
    }

    /// <summary>
    /// Empties the slot; the letter it held no longer has a container.
    /// </summary>
    public void Clean()
    {
        if (letter != null && letter.container == this)
            letter.container = null;
        letter = null;
    }

    /// <summary>
    /// Takes the letter, already moved here by DragLetter. A slot holds one letter: a fixed slot
    /// sends the newcomer back to the pool, any other slot sends its previous letter there.
    /// </summary>
    public void SetLetter(UI_Letter letter)
    {
        if (this.letter != null && this.letter != letter)
        {
            UI_Letter toPool = IsPredefined() ? letter : this.letter;
            toPool.ForceDragToDefaultContainer();
            if (toPool == letter)
                return;
        }

        this.letter = letter;
        letter.container = this;
        Messenger.Broadcast(GameEvent.LetterPlaced.ToString());
    }

    public void SetState(State state)
    {
        if (state == State.BackHide)
            back.SetActive(false);
    }
}
