/*
 * Delegate slots for opening a store page and reading login user data.
 */
using System;

namespace Undying.Service {
    public static class PlatformService {
        public static Action<string> StorePageImpl;
        public static Func<(string, string, string)> GetLoginUserDataImpl;
    }
}
