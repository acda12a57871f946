using UnityEngine;

/// <summary>
/// Gives several labels the same localized text, for example a caption and its shadow.
/// </summary>
public class LabelsContainer : MonoBehaviour {
    public UILabel[] labels = new UILabel[0];

    public void SetText(string key, string[] tags, object[] args) {
        foreach (UILabel label in labels) {
            if (label != null) {
                label.SetText(key, tags, args);
            }
        }
    }
}
