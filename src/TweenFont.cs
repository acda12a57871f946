/*
 * Swaps a label's bitmap font while it is hovered, and restores the font the label had at Awake on
 * hover out and on each enable.
 */
using UnityEngine;

public class TweenFont : MonoBehaviour
{
    public UILabel label;
    public UIFont fontOnHoverOver;
    
	private UIFont fontDefault;
	
	public void OnHoverOver()
	{
        label.bitmapFont = fontOnHoverOver;
	}
	
	public void OnHoverOut()
	{
        label.bitmapFont = fontDefault;
	}

    void Awake()
    {
        fontDefault = label.bitmapFont;
    }

    void OnEnable()
    {
        label.bitmapFont = fontDefault;
    }
}
