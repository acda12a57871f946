using System.Collections.Generic;

/// <summary>
/// The pool of letters for the phrase puzzle. Letters dropped outside a slot, or sent back, return
/// to its grid.
/// </summary>
public class UI_LetterList : UI_DataList
{
    public UI_Letter letterPrefab = null;

    /// <summary>
    /// Builds one letter per character, in random order.
    /// </summary>
    public void SetData(string letters)
    {
        List<char> chars = new List<char>(letters);
        chars.Shuffle();

        SetData(chars.ToArray(), letterPrefab);

        foreach (UI_Element element in CurrentElements)
        {
            element.GetComponent<DragLetter>().SetDefaultDragContainer(grid.gameObject);
        }
    }
}
