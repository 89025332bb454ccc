// Stand-in for Steam and Steamworks.NET (a running Steam client can't be had here): only the members
// that src/ calls. The signed-in user comes from the settings that README names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Steamworks {
    /// <summary>
    /// Keeps Steam state in process: Post queues a delivery that reaches every handler registered
    /// through Callback.Create only when RunCallbacks drains the queue, and user settings come from
    /// environment variables.
    /// </summary>
    public enum EResult { k_EResultOK = 1 }

    public enum EPersonaState { k_EPersonaStateOffline, k_EPersonaStateOnline }

    public record struct AppId_t(uint m_AppId);

    public record struct CSteamID(ulong m_SteamID) {
        public override string ToString() => m_SteamID.ToString();
    }

    public struct UserStatsReceived_t {
        public EResult m_eResult;
    }

    public struct UserStatsStored_t {
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t {
        public string m_rgchAchievementName;
    }

    public class Callback<T> {
        private static readonly List<Callback<T>> _live = new List<Callback<T>>();
        private readonly Action<T> _handler;

        private Callback(Action<T> handler) {
            _handler = handler;
        }

        public static Callback<T> Create(Action<T> handler) {
            var callback = new Callback<T>(handler);
            _live.Add(callback);
            return callback;
        }

        public void Dispose() {
            _live.Remove(this);
        }

        internal static void Deliver(T result) {
            _live.ToList().ForEach(callback => callback._handler(result));
        }
    }

    public static class SteamAPI {
        internal static readonly Queue<Action> queue = new Queue<Action>();

        /// <summary>
        /// Always succeeds here, clearing the queue and the received flag; the real SteamAPI.Init
        /// returns false when no Steam client is running.
        /// </summary>
        public static bool Init() {
            queue.Clear();
            SteamUserStats.received = false;
            return true;
        }

        public static void RunCallbacks() {
            while (queue.Count > 0) {
                queue.Dequeue()();
            }
        }

        internal static void Post<T>(T result) => queue.Enqueue(() => Callback<T>.Deliver(result));

        internal static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
    }

    public static class SteamUser {
        public static CSteamID GetSteamID() {
            return new CSteamID(ulong.Parse(SteamAPI.Setting("STEAM_USER_ID", "76561198000000001")));
        }

        // the user's id, then a fresh random part
        public static void GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket) {
            // cbMaxTicket is ignored here, so a buffer shorter than the 24-byte ticket throws; a
            // real ticket is built by Steam.
            var ticket = BitConverter.GetBytes(GetSteamID().m_SteamID).Concat(RandomNumberGenerator.GetBytes(16)).ToArray();
            ticket.CopyTo(pTicket, 0);
            pcbTicket = (uint)ticket.Length;
        }
    }

    public static class SteamFriends {
        public static string GetPersonaName() => SteamAPI.Setting("STEAM_PERSONA_NAME", "Player");

        public static string GetFriendPersonaName(CSteamID steamIDFriend) => steamIDFriend == SteamUser.GetSteamID() ? GetPersonaName() : "";

        public static EPersonaState GetPersonaState() {
            return SteamAPI.Setting("STEAM_PERSONA_STATE", "online") == "offline" ? EPersonaState.k_EPersonaStateOffline : EPersonaState.k_EPersonaStateOnline;
        }

        // the overlay is Steam's own window
        public static void ActivateGameOverlayToWebPage(string pchURL) {
            Console.WriteLine("[Steam overlay] " + pchURL);
        }
    }

    public static class SteamApps {
        // DLC ownership is a purchase: only a test's own call adds to it
        public static readonly HashSet<AppId_t> OwnedDlc = new HashSet<AppId_t>();

        public static bool BIsDlcInstalled(AppId_t appID) => OwnedDlc.Contains(appID);

        public static string GetCurrentGameLanguage() => SteamAPI.Setting("STEAM_LANGUAGE", "english");
    }

    public static class SteamUserStats {
        internal static bool received;
        private static readonly Dictionary<string, int> _stats = new Dictionary<string, int>();
        private static readonly HashSet<string> _achievements = new HashSet<string>();
        private static readonly HashSet<string> _unstored = new HashSet<string>();

        public static bool RequestCurrentStats() {
            SteamAPI.queue.Enqueue(() => received = true);
            SteamAPI.Post(new UserStatsReceived_t { m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool SetAchievement(string pchName) {
            if (!Ready(pchName)) {
                return false;
            }
            if (_achievements.Add(pchName)) {
                _unstored.Add(pchName);
            }
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved) {
            pbAchieved = _achievements.Contains(pchName);
            return Ready(pchName);
        }

        public static bool SetStat(string pchName, int nData) {
            if (!Ready(pchName)) {
                return false;
            }
            _stats[pchName] = nData;
            return true;
        }

        /// <summary>
        /// Unlike Steamworks, which returns false until the current stats are received, this read
        /// ignores the received flag.
        /// </summary>
        public static bool GetStat(string pchName, out int pData) => _stats.TryGetValue(pchName, out pData);

        public static bool StoreStats() {
            SteamAPI.Post(new UserStatsStored_t { m_eResult = EResult.k_EResultOK });
            foreach (var name in _unstored) {
                SteamAPI.Post(new UserAchievementStored_t { m_rgchAchievementName = name });
            }
            _unstored.Clear();
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo) {
            _stats.Clear();
            if (bAchievementsToo) {
                _achievements.Clear();
            }
            return true;
        }

        private static bool Ready(string pchName) => received && !string.IsNullOrEmpty(pchName);
    }
}
