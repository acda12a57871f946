/*
 * Keeps its object active only while the timer's gameplay interval matches the one named by
 * targetTime. It rechecks on each time-change message from Awake until OnDestroy.
 */
using UnityEngine;
using Game;

public class TimeDependableObject : MonoBehaviour
{
    public string targetTime
    {
        set
        {
            targetTimeIndex = TM_Timer.intervalNameToIndex( value );
            // An unknown name leaves the index at -1 and is logged.
            if( targetTimeIndex == -1 )
            {
                Debug.LogError("cannot convert"+value+" to index");
            }
        }
    }

    private int targetTimeIndex;

    void Awake()
    {
        Messenger.AddListener(TM_Event.TM_ChangeTime.ToString(), onTimeIsChanged);
        onTimeIsChanged();
    }

    void OnDestroy()
    {
        Messenger.RemoveListener(TM_Event.TM_ChangeTime.ToString(), onTimeIsChanged);
    }

    void onTimeIsChanged()
    {
        gameObject.SetActive( TM_Timer.self.gameplayInterval == targetTimeIndex );
    }
}
