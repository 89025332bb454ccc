/*
 * Delegate slots for DLC ownership checks, by festival value or by numeric app id.
 */
using System;

namespace Undying.Service {
    public enum FestivalDlc {
        _万圣节DLC
    }

    public static class DLCService {
        public static Func<FestivalDlc, bool> CheckFesDlcInstalledImpl;
        public static Func<uint, bool> CheckDlcInstalledImpl;
    }
}
