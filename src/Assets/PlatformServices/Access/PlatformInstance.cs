/*
 * Connects the game's achievement, stat, DLC, store-page and login hooks to Steamworks. Init
 * rewrites the debug file, creates the user service and requests current stats. It then registers
 * Steam callbacks and assigns private methods to the static delegates on AchievementService,
 * PlatformService and DLCService, and only then sets UsingSteam. Every unlock, stat change, reset
 * and stored-result callback is written both to the Unity log and to a text file under the data
 * path. The instance is created lazily on first access and reset on subsystem registration, which
 * first disposes its callbacks when an instance exists.
 */
using System;
using System.IO;
using System.Text;
using Undying.Platform;
using Undying.Platform.Steam;
using Undying.Service;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using AppId_t = Steamworks.AppId_t;

namespace Undying {
    public class PlatformInstance {
        private static PlatformInstance _instance;

        /// <summary>
        /// Becomes true only as the last step of Init, so it stays false if any earlier step
        /// throws.
        /// </summary>
        public bool UsingSteam = false;
        private SteamUserService _steamUserService;

        /// <summary>
        /// Kept in fields so Reload can dispose them; they are assigned in
        /// InitSteamAchievementService.
        /// </summary>
        private Callback<UserStatsReceived_t> userStatsReceived;
        private Callback<UserStatsStored_t> userStatsStored;
        private Callback<UserAchievementStored_t> userAchievementStored;

        private TextAsset mTxt;


        #region DLC Id

        #region Steam

        private AppId_t dlcId_Halloween_2021 = new AppId_t(1801540); //实际定义dlc_appid
        public const uint dlcID_Steam_Custom_Old = 1849330; //之前定义的Steam全国DLClist
        /// <summary>
        /// CheckDlcInstalled accepts either this id or dlcID_Steam_Custom_Old when asked for this
        /// id.
        /// </summary>
        public const uint dlcID_Steam_Custom_New = 1850650; //新定义的中区DLCList

        #endregion

        #endregion

        #region 记录文件路径

        /// <summary>
        /// Evaluated when the instance is constructed; each WriteTxt call opens, writes and closes
        /// this file.
        /// </summary>
        private string path = Application.dataPath + "/DebugSteamAchievement.txt";

        #endregion


        //自動重置
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Reload() {
            // Disposes the previous session's Steam callbacks so they stop reaching a discarded
            // instance; the next Instance access then builds a fresh one.
            if (_instance != null) {
                _instance.userStatsReceived.Dispose();
                _instance.userStatsStored.Dispose();
                _instance.userAchievementStored.Dispose();
            }

            _instance = null;
        }

        /// <summary>
        /// Creating the instance does not call Init; hooks and UserService stay unset until Init
        /// runs.
        /// </summary>
        public static PlatformInstance Instance {
            get {
                if (_instance == null) {
                    _instance = new PlatformInstance();
                }

                return _instance;
            }
 
        }

        public SteamUserService UserService => _steamUserService;

        /// <summary>
        /// The file is truncated first so this session's record starts with "Start Record". The
        /// stats request is asynchronous, and its result arrives through the userStatsReceived
        /// callback registered just after it.
        /// </summary>
        public void Init() {
            WriteTxt("Start Record", true);

            _steamUserService = new SteamUserService();

            SteamUserStats.RequestCurrentStats();

            InitSteamAchievementService();

            InitSteamDLCService();

            UsingSteam = true;
        }

        #region 成就

        private void InitSteamAchievementService() {
            userStatsReceived = Callback<UserStatsReceived_t>.Create(onUserStatsReceived);
            userStatsStored = Callback<UserStatsStored_t>.Create(onUserStatsStored);
            userAchievementStored = Callback<UserAchievementStored_t>.Create(onUserAchievementStored);

            // From here on, calls through these static delegates go to the Steam-backed methods
            // below.
            AchievementService.AchievementSuccess_ToPlatformImpl = AchievementSuccess;
            AchievementService.UpdateRecordImpl = RecordUpdate;
            AchievementService.GetRecordIntImpl = GetRecord_Int;
            AchievementService.CheckAchievementImpl = CheckAchievement;
            AchievementService.Platform_Achievement_AllClearImpl = ClearAll;
            AchievementService.Platform_Achievement_DataClearImpl = ClearData;

            PlatformService.StorePageImpl = OnStorePage;
            PlatformService.GetLoginUserDataImpl = GetUserData;
        }

        //成就解锁
        private void AchievementSuccess(string id) {
            string content;

            // SetAchievement only changes the local copy; StoreStats uploads it, and the outcome
            // comes back through onUserStatsStored and onUserAchievementStored.
            if (SteamUserStats.SetAchievement(id)) {
                content = "[SteamAchievement] Unlock Achievement Success:" + id;
                WriteTxt(content);
                Debug.Log(content);

                SteamUserStats.StoreStats();
            } else {
                content = "[SteamAchievement] ------Fail!!!!------ Unlock Achievement Fail:" + id;
                WriteTxt(content);
                Debug.LogError(content);
            }
        }

        //纪录数值更新
        private void RecordUpdate(string dataId, int count) {
            // Only a successful SetStat is logged and stored; a failed one leaves no entry in the
            // log or the file.
            if (SteamUserStats.SetStat(dataId, count)) {
                string content = "[SteamAchievement] DataUpdate Success:" + dataId + "," + count;
                WriteTxt(content);
                Debug.Log(content);

                SteamUserStats.StoreStats();
            }
        }

        //沒有製作OUT字段 呼叫者無法使用外部函式 得自行包裝
        private (bool, int) GetRecord_Int(string id) {
            // A stat that cannot be read returns (false, 0), so callers must check the flag to
            // tell it apart from a real 0.
            if (SteamUserStats.GetStat(id, out int data)) {
                return (true, data);
            }

            return (false, 0);
        }

        //檢查成就
        private bool CheckAchievement(string id) {
            // True only when the query succeeds and the achievement is unlocked; a failed query
            // reads as locked.
            if (SteamUserStats.GetAchievement(id, out var code)) {
                return code;
            }

            return false;
        }

        //清除成就與數據
        private void ClearAll() {
            // Passing true also resets achievements; ClearData passes false to keep them.
            SteamUserStats.ResetAllStats(true);

            string content = "[SteamAchievement] Clear Achievement ";
            WriteTxt(content);
            Debug.Log(content);
        }

        //清除數據留成就
        public void ClearData() {
            SteamUserStats.ResetAllStats(false);

            string content = "[SteamAchievement] Clear DataOnly";

            WriteTxt(content);
            Debug.Log(content);
        }

        #endregion

        /// <summary>
        /// With init true the file is replaced; otherwise the line is appended. Each entry ends
        /// with a newline.
        /// </summary>
        private void WriteTxt(string content, bool init = false) {
            if (init) {
                File.WriteAllText(path, content + "\n");
            } else {
                File.AppendAllText(path, content + "\n");
            }
        }

        /// <summary>
        /// Logs the result code of the asynchronous stats request made in Init.
        /// </summary>
        private void onUserStatsReceived(UserStatsReceived_t pCallback) {
            string content = "[SteamAchievement] User State Received " + pCallback.m_eResult;

            WriteTxt(content);
            Debug.Log(content);
        }

        private void onUserStatsStored(UserStatsStored_t pCallBack) {
            string content = "[SteamAchievement] User State Stored " + pCallBack.m_eResult;

            WriteTxt(content);
            Debug.Log(content);
        }

        private void onUserAchievementStored(UserAchievementStored_t pCallBack) {
            string content = "[SteamAchievement] User Achievement Stored " + pCallBack.m_rgchAchievementName;

            WriteTxt(content);
            Debug.Log(content);
        }


        /// <summary>
        /// Opens the Steam overlay on the store page of the given app id, which is inserted
        /// directly into the address.
        /// </summary>
        private void OnStorePage(string storeId) {
            SteamFriends.ActivateGameOverlayToWebPage($"https://store.steampowered.com/app/{storeId}/Undying/");
        }

        /// <summary>
        /// Returns (Steam ID, persona name, hex auth ticket), or three empty strings while
        /// SteamManager is not initialized.
        /// </summary>
        private (string, string, string) GetUserData() {
            // 如果 SteamManager 已初始化，调用 Steamworks API
            if (SteamManager.Initialized) {
                string userId = SteamUser.GetSteamID().ToString(); // 获取用户 ID
                string nickname = SteamFriends.GetPersonaName(); // 获取昵称

                // 获取认证 Token
                string steamAuthTicket = GetSteamAuthTicket();

                return (userId, nickname, steamAuthTicket);
            }

            return ("", "", "");
        }

        /// <summary>
        /// GetAuthSessionTicket fills up to 1024 bytes and reports the real length in pcbTicket.
        /// The buffer is trimmed to that length, and each byte becomes two lowercase hex digits;
        /// for example, bytes 0x0A and 0xFF give "0aff".
        /// </summary>
        string GetSteamAuthTicket() {
            byte[] ticket = new byte[1024];
            uint pcbTicket;
            SteamUser.GetAuthSessionTicket(ticket, ticket.Length, out pcbTicket);
            Array.Resize(ref ticket, (int)pcbTicket);

            var builder = new StringBuilder();
            for (var i = 0u; i < pcbTicket; i++)
                builder.AppendFormat("{0:x2}", ticket[i]);
            return builder.ToString();
        }

        #region 可下載內容DLC部分

        /// <summary>
        /// After this, DLCService's installed checks go to Steam.
        /// </summary>
        private void InitSteamDLCService() {
            //DLC
            DLCService.CheckFesDlcInstalledImpl = CheckFesDlcInstalled;
            DLCService.CheckDlcInstalledImpl = CheckDlcInstalled;
        }

        /// <summary>
        /// Only one festival value maps to a Steam DLC; every other value reports not installed.
        /// </summary>
        private bool CheckFesDlcInstalled(FestivalDlc dlcName) {

            if (dlcName == FestivalDlc._万圣节DLC)
                return SteamApps.BIsDlcInstalled(dlcId_Halloween_2021);

            return false;
        }


        /// <summary>
        /// For example, asking for dlcID_Steam_Custom_New is true if either the new or the old id
        /// is installed. Any other id is checked alone, so asking for the old id does not accept
        /// the new one.
        /// </summary>
        private bool CheckDlcInstalled(uint dlcId) {
            if (dlcId == dlcID_Steam_Custom_New) {
                return _CheckDlcInstalled(dlcID_Steam_Custom_New) || _CheckDlcInstalled(dlcID_Steam_Custom_Old);
            }

            return _CheckDlcInstalled(dlcId);
        }

        private bool _CheckDlcInstalled(uint dlcId) {
            return SteamApps.BIsDlcInstalled(new AppId_t(dlcId));
        }

        #endregion
    }
}
