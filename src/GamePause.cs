/// <summary>
/// Counted global pause: OnPause is broadcast on the first pause request and on any unpause that
/// leaves the count at zero, and IsActive reports the current state.
/// </summary>
public class GamePause
{
    private static bool _active = false;
    private static int _pauseCount = 0;

    public static bool IsActive()
    {
        return _active;
    }

    public static void Reset()
    {
        SetActive(false, true);
    }

    public static void SetActive(bool val, bool force)
    {
        // Zeroing the counter first means Reset always ends in an unpause broadcast.
        _pauseCount = 0;
        SetActive(val);
    }

    public static void SetActive(bool val)
    {
        // Example: two pauses then one unpause leave the count at 1, so the game stays paused and
        // nothing is broadcast.
        _pauseCount += (val) ? 1 : -1;
        if(_pauseCount < 0) _pauseCount = 0;

        if (!val && _pauseCount > 0) return;
        if (val && _pauseCount > 1) return;

        if (val)
        {
            Messenger.Broadcast<bool>(GameEvent.OnPause.ToString(), true);
            _active = true;
        }
        else
        {
            Messenger.Broadcast<bool>(GameEvent.OnPause.ToString(), false);
            _active = false;
        }
    }
}
