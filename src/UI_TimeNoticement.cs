/// <summary>
/// Notice beside the watch, opened while the cursor is over it during a time transition; it only
/// fades in and out.
/// </summary>
public class UI_TimeNoticement : UI_ElementSimple { }
