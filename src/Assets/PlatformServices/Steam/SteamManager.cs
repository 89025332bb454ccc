/*
 * Awake starts Steam and, only on success, initializes the platform instance; Update then pumps
 * Steam callbacks only while that start held.
 */
using Steamworks;
using Undying;
using UnityEngine;

public class SteamManager : MonoBehaviour {
    public static bool Initialized { get; private set; }

    private void Awake() {
        Initialized = SteamAPI.Init();
        if (Initialized) {
            PlatformInstance.Instance.Init();
        }
    }

    private void Update() {
        if (Initialized) {
            SteamAPI.RunCallbacks();
        }
    }
}
