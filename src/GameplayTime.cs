/*
 * Keeps a pause-aware clock: each frame adds the frame delta divided by timeScale, or zero while
 * GamePause is active, to time.
 */
using UnityEngine;

public class GameplayTime : MonoBehaviour {

    public static float deltaTime;
    public static float fixedDeltaTime;
    public static float time;

    void Update()
    {
        if (!GamePause.IsActive())
        {
            deltaTime = UnityEngine.Time.deltaTime/UnityEngine.Time.timeScale;
        }
        else
        {
            deltaTime = 0.0f;
        }

        fixedDeltaTime = UnityEngine.Time.fixedDeltaTime;
        time += deltaTime;
    }

}
