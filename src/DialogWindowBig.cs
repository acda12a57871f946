/// <summary>
/// The large dialog window.
/// </summary>
public class DialogWindowBig : DialogWindow {
}
