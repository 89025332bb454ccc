using Steamworks;

namespace Undying.Platform.Steam {
    public class SteamUserService : IUserService {
        UserInfo userInfo;

        public UserInfo GetUserInfo() {
            if (userInfo == null) {
                userInfo = new SteamUserInfo();
            }
            return userInfo;
        }

        public string GetUserLanguage() {
#if !UNITY_EDITOR && !RUNNING_FAKE_PLATFORM
            var steamLangId = SteamApps.GetCurrentGameLanguage();
#else
        string steamLangId = "english";
#endif
            switch (steamLangId) {
                case "english":
                    return "en";
                case "schinese":
                    return "zh-Hans";
                case "tchinese":
                    return "zh-Hant";
                default:
                    return "en";
            }
        }
    }
}
