// Stand-in for Steamworks.NET (the Steam client API), only what the game's scripts call.
// It ALWAYS REFUSES: there is no Steam client here, so SteamAPI.Init() returns false and nothing can make it succeed.
namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, System.Text.StringBuilder pchDebugText);

    public static class SteamAPI
    {
        // Never asks for a relaunch through Steam.
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return false;
        }

        // No Steam client, so the API never starts.
        public static bool Init()
        {
            return false;
        }

        public static void RunCallbacks()
        {
        }

        public static void Shutdown()
        {
        }
    }

    public static class SteamClient
    {
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
        }
    }

    public static class Packsize
    {
        public static bool Test()
        {
            return true;
        }
    }

    public static class DllCheck
    {
        public static bool Test()
        {
            return true;
        }
    }
}
