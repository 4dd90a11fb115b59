using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test on a fresh engine, fresh singletons and its own PlayerPrefs file; Restart
/// keeps the file, as a second launch of the game would.
/// </summary>
public static class TestGame
{
    static string prefsFile;

    public static void Fresh(int seed = 1)
    {
        prefsFile = Path.Combine(Path.GetTempPath(), "drift-test-" + Guid.NewGuid().ToString("N") + ".json");
        Relaunch(seed);
        PlayerPrefs.DeleteAll();
    }

    public static Scene Start(int seed = 1)
    {
        Fresh(seed);
        return Scene.Build();
    }

    /// <summary>Quits (PlayerPrefs saved) and launches again on the same file.</summary>
    public static Scene Restart(int seed = 1)
    {
        PlayerPrefs.Save();
        Relaunch(seed);
        return Scene.Build();
    }

    static void Relaunch(int seed)
    {
        Engine.Reset();
        SetStatic(typeof(DataModel), "_instance", null);
        SetStatic(typeof(PvpRankServer), "_instance", null);
        SetStatic(typeof(BelriniaEA.Localization), "_instance", null);
        ((System.Collections.IList)typeof(Schedule).GetField("list", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Application.systemLanguage = SystemLanguage.English;
        Ads.OnAdsFinished = null;
        PlayerPrefs.UseFile(prefsFile);
        UnityEngine.Random.InitState(seed);
    }

    public static void SetStatic(Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
    }

    public static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
    }
}
