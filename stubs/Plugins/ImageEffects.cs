// Stand-in for Unity's Standard Assets image effects: the colour-correction curves, only what the game's scripts call.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ColorCorrectionCurves : MonoBehaviour
    {
        public AnimationCurve redChannel = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        public AnimationCurve greenChannel = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        public AnimationCurve blueChannel = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

        // Nothing is drawn here, so there is no colour ramp to rebuild: the curves are the whole state.
        public void UpdateParameters()
        {
        }
    }
}
