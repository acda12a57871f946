/// <summary>
/// 각종 UI delegate들이 들어갈 곳
/// </summary>
public class UI_Delegates
{
    public delegate void VoidDelegate();
    /// <summary>
    /// Callback that receives the element that raised the event, as used by
    /// onCloseFinished_ArgElement.
    /// </summary>
    public delegate void VoidElementDelegate(UI_Element element);
}
