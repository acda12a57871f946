/// <summary>
/// The dialog window of normal size.
/// </summary>
public class DialogWindowNormal : DialogWindow {
}
