/*
 * Wraps a Steam ID as a UserInfo. The parameterless constructor uses the logged-in user's ID, and
 * the other constructor uses any given ID. The ID string and persona name are fetched once, on
 * first request, and cached in their fields. Online state is queried again on every call.
 */
using Steamworks;

namespace Undying.Platform.Steam {
    public class SteamUserInfo : UserInfo {
        internal CSteamID steamID;
        internal string userId;
        internal string nickName;
        public SteamUserInfo() {
            steamID = SteamUser.GetSteamID();
        }

        public SteamUserInfo(CSteamID steamID) {
            this.steamID = steamID;
        }

        public override string GetUserId() {
            if (userId == null) {
                userId = steamID.ToString();
            }
            return userId;
        }

        public override string GetNickname() {
            if (nickName == null) {
                nickName = SteamFriends.GetFriendPersonaName(steamID);
            }
            return nickName;
        }

        public override OnlineStatus GetOnlineState() {
            // Any persona state other than offline, such as away or busy, counts as Online.
            if (SteamFriends.GetPersonaState() != EPersonaState.k_EPersonaStateOffline) {
                return OnlineStatus.Online;
            } else {
                return OnlineStatus.Offline;
            }
        }

        public override string ToString() {
            return string.Format("UserID: {0}, NickName {1}, Status {2}", GetUserId(), GetNickname(), GetOnlineState());
        }
    }
}
