/*
 * Drives a chain of HelpElementTK tips found among this object's children: Show links the named
 * tips through nextHelp and shows the first, and each tip's Close then shows the next. Lookup,
 * Close and the query methods match on the elements' own fields.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

public class HelpControllerTK : MonoBehaviour
{
    public List<HelpElementTK> elements = new List<HelpElementTK>();

    private HelpElementTK currentElement;

    private void Start()
    {
        // Runs once; a child without HelpElementTK adds a null entry to the list.
        for (int i = 0; i < transform.childCount; i++)
        {
            elements.Add(transform.GetChild(i).GetComponent<HelpElementTK>());
        }
    }

    public void Show(Action onShow, Action onClose, params string[] names)
    {
        if (names.Length == 0)
            return;

		
		// Example: names A, B, C give A.nextHelp = B, B.nextHelp = C, C.nextHelp = null; if B is
		// not a child, A.nextHelp is null and the loop stops there.
		int elementIndex = 0;
		// If the first name is not found, element is null and nothing is linked or shown.
		HelpElementTK element = GetElement(names[elementIndex]);
		while (element != null)
		{
			if (names.Length - 1 > elementIndex) {
				element.nextHelp = GetElement(names[elementIndex + 1]);
			} else {
				element.nextHelp = null;
			}
			element = element.nextHelp;
			elementIndex++;
		}

        currentElement = GetElement(names[0]);

        if (currentElement != null)
            currentElement.Show(onShow, onClose);
    }

    /// <summary>
    /// Waits only when run through StartCoroutine; calling it directly just creates the iterator
    /// and runs nothing.
    /// </summary>
    public IEnumerator Show(float delay, Action onShow, Action onClose, params string[] names)
    {
        yield return new WaitForSeconds(delay);
        Show(onShow, onClose, names);
    }

    public void Close()
    {
        // Closes the first element whose show flag is set, which schedules that chain's next tip.
        var target = elements.Find(n => { return n.show; });
        if (target != null)
            target.Close();
    }

    public string GetShowName()
    {
        var target = elements.Find(n => { return n.show; });
        if (target != null)
            return target.name;

        return string.Empty;
    }

    public bool Showing(string name)
    {
        var target = elements.Find(n => { return (n.showing && n.name == name); });
        if (target != null)
            return true;

        return false;
    }

    private HelpElementTK GetElement(string name)
    {
        foreach (var element in elements)
            if (element.name == name)
                return element;

        return null;
    }
}
