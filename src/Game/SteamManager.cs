/*
 * Keeps a single SteamManager component that starts the Steam API, pumps its callbacks each frame
 * and shuts the API down on destroy. Init must run first: it finds or creates the component under
 * the given parent and calls InitInstance. Until then, reading initialized dereferences a null
 * instance.
 */
using UnityEngine;
using System;
using System.Text;

using Steamworks;

namespace Game
{
    [DisallowMultipleComponent]
    class SteamManager : MonoBehaviour
    {
        /// <summary>
        /// Static, so it spans the whole process. It is set only after SteamAPI.Init succeeds: a
        /// failed start may be retried, but a second start after success throws.
        /// </summary>
        protected static bool _EverInialized = false;

        static SteamManager _instance = null;
        static SteamManager instance
        {
            get
            {
                return _instance;
            }
        }

        protected bool _bInitialized = false;
        public static bool initialized
        {
            get
            {
                return instance._bInitialized;
            }
        }

        /// <summary>
        /// Held in a field so the delegate passed to native code is not garbage-collected while
        /// Steam can still call it.
        /// </summary>
        protected SteamAPIWarningMessageHook_t _SteamAPIWarningMessageHook;
        protected static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
        {
            Debug.LogWarning(pchDebugText);
        }

        public void InitInstance(uint steamAppID)
        {
            if (_EverInialized)
            {
                throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
            }

            gameObject.hideFlags = HideFlags.DontSave;

            // Both version checks only log, and initialization continues either way.
            if (!Packsize.Test())
            {
                Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
            }

            if (!DllCheck.Test())
            {
                Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
            }

            try
            {
                // When Steam reports that the game must be relaunched through its client, this
                // process quits.
                if (SteamAPI.RestartAppIfNecessary(new AppId_t(steamAppID)))
                {
                    Application.Quit();
                    return;
                }
            }
            catch (System.DllNotFoundException e)
            { // We catch this exception here, as it will be the first occurance of it.
                Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

                Application.Quit();
                return;
            }

            _bInitialized = SteamAPI.Init();
            if (!_bInitialized)
            {
                Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);

                return;
            }

            _EverInialized = true;

            _SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(_SteamAPIWarningMessageHook);
        }

        public static void Init(Transform parent, uint steamAppID)
        {
            _instance = FindObjectOfType<SteamManager>();
            if (_instance == null)
            {
                _instance = new GameObject("SteamManager")
                {
                    transform =
                    {
                        parent = parent
                    }

                }.AddComponent<SteamManager>();
            }

            _instance.InitInstance(steamAppID);
        }

        /// <summary>
        /// Only the registered instance clears the static reference and shuts Steam down, and only
        /// if its start succeeded.
        /// </summary>
        void OnDestroy()
        {
            if (_instance != this)
            {
                return;
            }

            _instance = null;

            if (!_bInitialized)
            {
                return;
            }

            SteamAPI.Shutdown();
        }

        /// <summary>
        /// Callbacks are pumped only after a successful start.
        /// </summary>
        void Update()
        {
            if (!_bInitialized)
            {
                return;
            }

            // Run Steam client callbacks
            SteamAPI.RunCallbacks();
        }
    }
}
