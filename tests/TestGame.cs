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

    /// <summary>Runs frames until the player's car has passed the distance.</summary>
    public static void DriveTo(Scene s, float distance)
    {
        for (int i = 0; i < 10000 && s.carMgr.AbsolutePosition < distance; i++)
        {
            Engine.Step(Scene.STEP);
        }
    }

    /// <summary>
    /// Plays as a good player until the car passes the distance: holds through every revealed
    /// area from its start to its end and taps every line.
    /// </summary>
    public static void PlayClean(Scene s, float until)
    {
        for (int i = 0; i < 10000 && s.carMgr.AbsolutePosition < until; i++)
        {
            var pos = s.carMgr.AbsolutePosition;
            var next = s.driftAreaMgr.show.Find(a => !a.isStop && a.from + 0.5f > pos);
            if (next == null || next.from > until)
            {
                Engine.Step(Scene.STEP);
                continue;
            }
            if (next.isLine)
            {
                DriveTo(s, (next.from + next.to) * 0.5f);
                s.Down();
                s.Up();
            }
            else
            {
                DriveTo(s, next.from + 0.5f);
                s.Down();
                DriveTo(s, next.to - 0.5f);
                s.Up();
            }
        }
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
