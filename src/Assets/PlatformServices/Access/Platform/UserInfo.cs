/*
 * Abstract user description: subclasses supply id, nickname and online state, which ToString joins
 * into one line; RequestUserCallback hands a UserInfo to a handler.
 */
namespace Undying.Platform {
    public enum OnlineStatus {
        Online,
        Offline
    }

    public abstract class UserInfo {
        public abstract string GetUserId();
        public abstract string GetNickname();
        public abstract OnlineStatus GetOnlineState();

        public override string ToString() {
            return string.Format("UserID: {0}, NickName {1}, Status {2}", GetUserId(), GetNickname(), GetOnlineState());
        }
    }

    public delegate void RequestUserCallback(UserInfo user);
}
