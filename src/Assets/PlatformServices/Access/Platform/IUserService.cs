/*
 * Contract for reading the current user's info and language code.
 */
namespace Undying.Platform {
    /// <summary>
    /// 获取用户相关信息接口
    /// </summary>
    public interface IUserService {
        UserInfo GetUserInfo();

        string GetUserLanguage();
    }
}
