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

    /// <summary>A single run from the menu's play button, up to the countdown's GO.</summary>
    public static Scene StartRun()
    {
        var s = Start();
        s.Click("btn_play");
        s.Wait(4.05f);
        return s;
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
        Assert.True(s.carMgr.AbsolutePosition >= distance, "the car stopped before " + distance);
    }

    public static float From(Scene s, int i)
    {
        return s.pathEffectArea.cfgs[i].From * s.track.Length;
    }

    public static float To(Scene s, int i)
    {
        return s.pathEffectArea.cfgs[i].To * s.track.Length;
    }

    public static float At(Scene s, int i)
    {
        return s.pathEffectArea.cfgs[i].At * s.track.Length;
    }

    /// <summary>Taps line i, or holds area i from just inside its start to just before its end.</summary>
    public static void DriftClean(Scene s, int i)
    {
        if (s.pathEffectArea.cfgs[i].type == PathEffectRegion.RegionType.line)
        {
            DriveTo(s, At(s, i));
            Assert.True(s.Down());
            return;
        }
        DriveTo(s, From(s, i) + 0.5f);
        Assert.True(s.Down());
        DriveTo(s, To(s, i) - 0.5f);
        s.Up();
    }

    /// <summary>Plays every area and line that starts before the distance cleanly, then drives on to it.</summary>
    public static void PlayClean(Scene s, float until)
    {
        var cfgs = s.pathEffectArea.cfgs;
        for (int i = 0; i < cfgs.Count && Math.Max(From(s, i), At(s, i)) < until; i++)
        {
            if (cfgs[i].type != PathEffectRegion.RegionType.stopLine)
            {
                DriftClean(s, i);
            }
        }
        DriveTo(s, until);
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
