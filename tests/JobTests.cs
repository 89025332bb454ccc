/*
 * Runs the scripts under the engine and Steam stubs and checks, through the service delegates,
 * what the platform wiring does once play mode starts. Every test begins with Play, which resets
 * the player loop and reloads the example scene, since scripts and stubs keep static state. The
 * constructor's environment variables supply the signed-in user that the Steam stub reports.
 * Captured Console output lets tests count and match logged lines.
 */
using System;
using System.IO;
using System.Linq;
using Steamworks;
using Undying;
using Undying.Platform;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// the scripts keep static state, as Unity's do
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests {
    private const string UserId = "76561198000012345";
    private const string Received = "[SteamAchievement] User State Received k_EResultOK";
    private readonly StringWriter _log = new StringWriter();
    private readonly StringWriter _errors = new StringWriter();

    /// <summary>
    /// xUnit builds one instance per test, so each test starts with empty log and error writers.
    /// </summary>
    public JobTests() {
        Environment.SetEnvironmentVariable("STEAM_USER_ID", UserId);
        Environment.SetEnvironmentVariable("STEAM_PERSONA_NAME", "Tester");
        Console.SetOut(_log);
        Console.SetError(_errors);
    }

    // a new play mode with the example's scene; the first frame delivers the stats
    private static FloatWatermarkManager Play(int frames = 1) {
        PlayerLoop.EnterPlayMode();
        var manager = Program.LoadScene();
        // With frames = 0, every component has had Awake but none has run Start or Update.
        Frames(frames);
        return manager;
    }

    private static void Frames(int count) {
        for (var i = 0; i < count; i++) {
            PlayerLoop.Frame(0.1f);
        }
    }

    /// <summary>
    /// Matches whole lines only, so a count of 2 after two play modes means each play mode logged
    /// exactly one received line.
    /// </summary>
    private int ReceivedCount() {
        return _log.ToString().Split(Environment.NewLine).Count(line => line == Received);
    }

    [Fact]
    public void StartWiresThePlatformOncePerPlayMode() {
        Play();
        Assert.True(SteamManager.Initialized && PlatformInstance.Instance.UsingSteam);
        // A delegate's Target is the instance its method belongs to, so these show that the slots
        // hold the platform instance's own methods.
        Assert.Same(PlatformInstance.Instance, AchievementService.AchievementSuccess_ToPlatformImpl.Target);
        Assert.Same(PlatformInstance.Instance, PlatformService.StorePageImpl.Target);
        Assert.Same(PlatformInstance.Instance, DLCService.CheckDlcInstalledImpl.Target);
        Assert.Equal(1, ReceivedCount());
        Play();
        Assert.Equal(2, ReceivedCount());
    }

    [Fact]
    public void UserServiceGivesTheSignedInUserAndLanguage() {
        Play();
        var user = PlatformInstance.Instance.UserService.GetUserInfo();
        Assert.Equal((UserId, "Tester", OnlineStatus.Online), (user.GetUserId(), user.GetNickname(), user.GetOnlineState()));
        // The user info reads persona state when asked, so changing the variable after GetUserInfo
        // still changes the answer.
        Environment.SetEnvironmentVariable("STEAM_PERSONA_STATE", "offline");
        Assert.Equal(OnlineStatus.Offline, user.GetOnlineState());
        // A Steam language not listed, such as french, falls back to en.
        foreach (var (steam, expected) in new[] { ("schinese", "zh-Hans"), ("tchinese", "zh-Hant"), ("english", "en"), ("french", "en") }) {
            Environment.SetEnvironmentVariable("STEAM_LANGUAGE", steam);
            Assert.Equal(expected, PlatformInstance.Instance.UserService.GetUserLanguage());
        }
    }

    [Fact]
    public void UnlockedAchievementsReadBackAndAnEmptyIdFails() {
        Play();
        AchievementService.AchievementSuccess_ToPlatformImpl("ACH_WIN");
        AchievementService.AchievementSuccess_ToPlatformImpl("ACH_DIE");
        // An empty id is expected to fail, logging to the error stream rather than the normal log.
        AchievementService.AchievementSuccess_ToPlatformImpl("");
        Assert.True(AchievementService.CheckAchievementImpl("ACH_WIN"));
        Assert.True(AchievementService.CheckAchievementImpl("ACH_DIE"));
        Assert.False(AchievementService.CheckAchievementImpl("ACH_FLY"));
        Assert.Contains("[SteamAchievement] Unlock Achievement Success:ACH_WIN", _log.ToString());
        Assert.Contains("[SteamAchievement] ------Fail!!!!------ Unlock Achievement Fail:", _errors.ToString());
    }

    [Fact]
    public void RecordedStatsReadBack() {
        Play();
        AchievementService.UpdateRecordImpl("kills", 7);
        AchievementService.UpdateRecordImpl("deaths", 3);
        Assert.Equal((true, 7), AchievementService.GetRecordIntImpl("kills"));
        Assert.Equal((true, 3), AchievementService.GetRecordIntImpl("deaths"));
        // An unset stat gives (false, 0): TryGetValue fails and leaves the out value at its
        // default.
        Assert.Equal((false, 0), AchievementService.GetRecordIntImpl("never"));
    }

    [Fact]
    public void DataClearKeepsAchievementsAndFullClearDropsBoth() {
        Play();
        AchievementService.AchievementSuccess_ToPlatformImpl("ACH_CLEAR");
        AchievementService.UpdateRecordImpl("coins", 5);
        AchievementService.Platform_Achievement_DataClearImpl();
        Assert.True(AchievementService.CheckAchievementImpl("ACH_CLEAR"));
        Assert.Equal((false, 0), AchievementService.GetRecordIntImpl("coins"));
        // Setting coins again before the full clear makes its later (false, 0) the full clear's
        // own result, not a leftover of the data clear.
        AchievementService.UpdateRecordImpl("coins", 5);
        AchievementService.Platform_Achievement_AllClearImpl();
        Assert.False(AchievementService.CheckAchievementImpl("ACH_CLEAR"));
        Assert.Equal((false, 0), AchievementService.GetRecordIntImpl("coins"));
    }

    [Fact]
    public void StorePageOpensInTheOverlay() {
        Play();
        PlatformService.StorePageImpl("1234");
        Assert.Contains("https://store.steampowered.com/app/1234/Undying/", _log.ToString());
    }

    [Fact]
    public void LoginUserDataGivesIdNicknameAndHexTicket() {
        Play();
        var (id, nickname, ticket) = PlatformService.GetLoginUserDataImpl();
        Assert.Equal((UserId, "Tester"), (id, nickname));
        // Lowercase hex of whole bytes, starting with the 8 bytes of the user id in BitConverter's
        // byte order.
        Assert.Matches("^([0-9a-f]{2})+$", ticket);
        Assert.StartsWith(Convert.ToHexStringLower(BitConverter.GetBytes(ulong.Parse(UserId))), ticket);
    }

    [Fact]
    public void DlcChecksFollowOwnership() {
        Play();
        // OwnedDlc is static and outlives play modes, so it is emptied before the not-owned
        // checks.
        SteamApps.OwnedDlc.Clear();
        Assert.False(DLCService.CheckFesDlcInstalledImpl(FestivalDlc._万圣节DLC));
        Assert.False(DLCService.CheckDlcInstalledImpl(1850650));
        SteamApps.OwnedDlc.Add(new AppId_t(1849330));
        // The id asked about differs from the id owned: 1850650 is expected to count as installed
        // once 1849330 is owned.
        Assert.True(DLCService.CheckDlcInstalledImpl(1850650));
        SteamApps.OwnedDlc.Add(new AppId_t(1801540));
        Assert.True(DLCService.CheckFesDlcInstalledImpl(FestivalDlc._万圣节DLC));
    }

    [Fact]
    public void DebugRecordHoldsEveryLineAndStartsAnewEachPlayMode() {
        Play();
        AchievementService.AchievementSuccess_ToPlatformImpl("ACH_RECORD");
        // The stored lines come from callbacks, so they appear only after this frame's
        // RunCallbacks.
        Frames(1);
        var path = Path.Combine(Application.dataPath, "DebugSteamAchievement.txt");
        Assert.Equal(new[] {
            "Start Record", Received, "[SteamAchievement] Unlock Achievement Success:ACH_RECORD",
            "[SteamAchievement] User State Stored k_EResultOK", "[SteamAchievement] User Achievement Stored ACH_RECORD"
        }, File.ReadAllLines(path));
        Play();
        // Play's single frame delivers the stats again, so the rewritten file holds just these two
        // lines.
        Assert.Equal(new[] { "Start Record", Received }, File.ReadAllLines(path));
    }

    [Fact]
    public void WatermarksShowTheUserIdAndMoveOnlyAfterTheCooldown() {
        var manager = Play(0);
        var second = new GameObject();
        second.AddComponent<RectTransform>();
        second.AddComponent<FloatWatermarkManager>();
        Frames(3);
        var watermarks = manager.gameObject.children;
        Assert.Equal(3, watermarks.Count);
        Assert.All(watermarks, watermark => Assert.Equal(UserId, watermark.GetComponent<Text>().text));
        Assert.False(second.activeSelf);
        Assert.Empty(second.children);
        // Vector2 is a struct, so each call returns a snapshot that later moves can't change.
        Vector2[] Anchors() => watermarks.Select(watermark => watermark.GetComponent<RectTransform>().anchorMin).ToArray();
        var anchors = Anchors();
        // At 0.1 s a frame, 93 frames since Play(0) is about 9.3 s, under the scene's 10 s
        // changePositionTime; 103 frames is about 10.3 s, past it.
        Frames(90);
        Assert.Equal(anchors, Anchors());
        Frames(10);
        Assert.NotEqual(anchors, Anchors());
    }
}
