/*
 * Delegate slots that a platform implementation fills; each starts null, so callers can invoke one
 * only after something assigns it.
 */
using System;

namespace Undying.Service {
    public static class AchievementService {
        public static Action<string> AchievementSuccess_ToPlatformImpl;
        public static Action<string, int> UpdateRecordImpl;
        public static Func<string, (bool, int)> GetRecordIntImpl;
        public static Func<string, bool> CheckAchievementImpl;
        public static Action Platform_Achievement_AllClearImpl;
        public static Action Platform_Achievement_DataClearImpl;
    }
}
