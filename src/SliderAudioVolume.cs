using System;

/// <summary>
/// Volume slider that also tells when a drag of it begins.
/// </summary>
public class SliderAudioVolume : UI_Slider {
    public Action onDragStarted;

    private void OnDragStart() {
        if (onDragStarted != null) {
            onDragStarted();
        }
    }
}
