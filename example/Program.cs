// Does Unity's part as the host of the scripts: enters play mode, loads the start scene, runs the
// player loop for 25 simulated seconds, then prints what the screen shows.
using System;
using System.Reflection;
using Undying;
using UnityEngine;
using UnityEngine.UI;

public static class Program {
    public static void Main() {
        PlayerLoop.EnterPlayMode();
        var manager = LoadScene();
        // 250 frames of 0.1 s make the 25 simulated seconds.
        for (var i = 0; i < 250; i++) {
            PlayerLoop.Frame(0.1f);
        }
        foreach (var watermark in manager.gameObject.children) {
            Console.WriteLine($"watermark \"{watermark.GetComponent<Text>().text}\" at {watermark.GetComponent<RectTransform>().anchorMin}");
        }
    }

    // the start scene as Unity deserializes it
    public static FloatWatermarkManager LoadScene() {
        // AddComponent runs Awake at once, so SteamManager initializes the platform before the
        // watermark objects exist.
        new GameObject().AddComponent<SteamManager>();
        var prefab = new GameObject();
        prefab.AddComponent<RectTransform>();
        var watermark = Serialized(prefab.AddComponent<Watermark>(), "text", prefab.AddComponent<Text>());
        var target = new GameObject();
        target.AddComponent<RectTransform>();
        var manager = Serialized(target.AddComponent<FloatWatermarkManager>(), "prefab", watermark);
        return Serialized(Serialized(manager, "watermarkCount", 3), "changePositionTime", 10f);
    }

    /// <summary>
    /// Fields are set after AddComponent has run Awake, so only Start and later see them. Only
    /// fields declared on T itself are found.
    /// </summary>
    private static T Serialized<T>(T component, string field, object value) {
        typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        return component;
    }
}
