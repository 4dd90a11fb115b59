/*
 * Checks the game's saved-data rules through DataModel, PvpRankServer, RankData and PvpUserInfo.
 * Each test starts from TestGame.Fresh, seeds PlayerPrefs or fields, then reads the results back
 * or reloads them. The rules covered are: PvP chances refill an hour after the last launch,
 * unlocked cars and watched-ad counts persist in PlayerPrefs, and rank moves update the 50-entry
 * top list and fire callbacks. Saved rank data also drops with idle days or is rebuilt when it
 * cannot be decoded, and PvP round scores clamp at zero and break ties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

public class DataRuleTests
{
    [Fact]
    public void PvpChancesResetOnlyAnHourAfterTheLastLaunch()
    {
        TestGame.Fresh();
        // Thirty minutes since the last launch is too soon, so the saved 1 free and 4 total
        // chances are kept.
        PlayerPrefs.SetString("lastLoginTime", DateTime.Now.AddMinutes(-30).ToString());
        PlayerPrefs.SetInt("pvpFreeLeftTimes", 1);
        PlayerPrefs.SetInt("pvpTotalLeftTimes", 4);
        Assert.Equal((1, 4), (DataModel.Instance.pvpFreeLeftTimes, DataModel.Instance.pvpTotalLeftTimes));

        TestGame.Fresh();
        // Sixty-one minutes is past the hour, so even saved zeros come back as 3 free and 10
        // total.
        PlayerPrefs.SetString("lastLoginTime", DateTime.Now.AddMinutes(-61).ToString());
        PlayerPrefs.SetInt("pvpFreeLeftTimes", 0);
        PlayerPrefs.SetInt("pvpTotalLeftTimes", 0);
        Assert.Equal((3, 10), (DataModel.Instance.pvpFreeLeftTimes, DataModel.Instance.pvpTotalLeftTimes));

        var culture = CultureInfo.CurrentCulture;
        try
        {
            TestGame.Fresh();
            // The chance is spent under an Arabic culture and read back under US English. Getting
            // 2 and 9, one spend below 3 and 10, shows the saved state was read across cultures
            // without a reset.
            CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
            DataModel.Instance.UsePvpTimes();
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            TestGame.Restart();
            Assert.Equal((2, 9), (DataModel.Instance.pvpFreeLeftTimes, DataModel.Instance.pvpTotalLeftTimes));
        }
        finally
        {
            // Restores the culture so later tests do not run under the one set here.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void UsePvpTimesSpendsFreeChancesFirstAndNothingAtZero()
    {
        TestGame.Fresh();
        var dm = DataModel.Instance;
        dm.pvpFreeLeftTimes = 1;
        dm.pvpTotalLeftTimes = 4;
        // While free chances remain, a spend takes one from free and one from total.
        dm.UsePvpTimes();
        Assert.Equal((0, 3), (dm.pvpFreeLeftTimes, dm.pvpTotalLeftTimes));
        // With free at zero, only the total drops.
        dm.UsePvpTimes();
        Assert.Equal((0, 2), (dm.pvpFreeLeftTimes, dm.pvpTotalLeftTimes));
        dm.pvpFreeLeftTimes = 2;
        dm.pvpTotalLeftTimes = 0;
        // A total of zero blocks the spend, so the 2 free chances stay.
        dm.UsePvpTimes();
        Assert.Equal((2, 0), (dm.pvpFreeLeftTimes, dm.pvpTotalLeftTimes));
    }

    [Fact]
    public void UnlockedCarsAreReadAndWrittenAsOneString()
    {
        TestGame.Fresh();
        // The x part is not a car number; cars 2 and 5 still read as unlocked.
        PlayerPrefs.SetString("unlockcars", "0_2_x_5");
        var dm = DataModel.Instance;
        Assert.True(dm.isCarUnlock(2) && dm.isCarUnlock(5));
        Assert.False(dm.isCarUnlock(1));
        // Unlocking car 3 twice appends it once. The rewritten string drops the x and keeps the
        // other cars in their order.
        dm.SetUnlockCar(3);
        dm.SetUnlockCar(3);
        Assert.Equal("0_2_5_3", PlayerPrefs.GetString("unlockcars"));

        TestGame.Fresh();
        // A new game starts with car 0 unlocked and car 1 locked.
        Assert.True(DataModel.Instance.isCarUnlock(0));
        Assert.False(DataModel.Instance.isCarUnlock(1));
    }

    [Fact]
    public void WatchedAdCountsSurviveReadingTheCarConfig()
    {
        TestGame.Fresh();
        PlayerPrefs.SetInt("videoCount1", 2);
        var dm = DataModel.Instance;
        // Car 1's config asks for 3 ads, and reading it leaves the saved count of 2 in place.
        Assert.Equal(3, dm.GetCarCfg(1).ads);
        Assert.Equal(2, dm.WatchVideoCount(1));
        dm.WatchVideo(1);
        dm.Saving();
        Assert.Equal(3, PlayerPrefs.GetInt("videoCount1"));
    }

    [Fact]
    public void RankUpEntersTheTopListAndRankDownLeavesIt()
    {
        TestGame.Fresh();
        DataModel.Instance.playerName = "Me";
        var server = PvpRankServer.Instance;
        var events = new List<string>();
        server.onRankUp = (r, o) => events.Add("up " + r + " " + o);
        server.onRankDown = (r, o) => events.Add("down " + r + " " + o);
        server.rankData.rank = 60;

        // Climbing 15 from rank 60 lands at 45. That is inside the top list, so the player's
        // entry, with nameIdx -1, is inserted at index 44 and the list grows from 50 to 51.
        TestGame.Call(server, "OnRankUp", 15);
        Assert.Equal(45, server.rankData.rank);
        Assert.Equal(51, server.rankData.RankList.Count);
        Assert.Equal(-1, server.rankData.RankList[44].nameIdx);
        Assert.Equal("Me", server.rankData.RankList[44].name);

        // Dropping 10 to rank 55 takes the player back out of the list. Each callback receives the
        // new rank and the distance moved.
        TestGame.Call(server, "OnRankDown", 10);
        Assert.Equal(55, server.rankData.rank);
        Assert.Equal(-1, server.rankData.RankList.FindIndex(r => r.nameIdx == -1));
        Assert.Equal(new[] { "up 45 15", "down 55 10" }, events);
    }

    [Fact]
    public void RankMovesWithinTheListClampsAtOneAndIgnoresZero()
    {
        TestGame.Fresh();
        var server = PvpRankServer.Instance;
        int events = 0;
        server.onRankUp = (r, o) => events++;
        server.onRankDown = (r, o) => events++;
        server.rankData.rank = 10;
        var entry = server.rankData.RankList[9];

        // A climb of 20 from rank 10 clamps at rank 1. The same entry moves from index 9 to index
        // 0, and the list stays at 50.
        TestGame.Call(server, "OnRankUp", 20);
        Assert.Equal(1, server.rankData.rank);
        Assert.Same(entry, server.rankData.RankList[0]);
        Assert.Equal(50, server.rankData.RankList.Count);

        TestGame.Call(server, "OnRankUp", 5);
        // At rank 1 a further climb changes nothing, and so does a move of zero. Neither fires a
        // callback, so only the first move is counted.
        TestGame.Call(server, "OnRankDown", 0);
        Assert.Equal(1, server.rankData.rank);
        Assert.Equal(1, events);
    }

    [Fact]
    public void SavedRankDropsForIdleDaysOnlyUpTo1000AndBadDataRebuilds()
    {
        TestGame.Fresh();
        var data = PvpRankServer.Instance.rankData;
        data.rank = 400;
        data.lastPvpTime = DateTime.Now.AddDays(-3).ToBinary();
        PlayerPrefs.SetString("rankData", data.SerializeToString());
        // Clearing the cached instance makes the next Instance read load the server again from the
        // saved rankData.
        TestGame.SetStatic(typeof(PvpRankServer), "_instance", null);
        var dropped = PvpRankServer.Instance.rankData;
        // Three idle days move rank 400 down by between 1 and 117 places, at most 39 a day, and
        // reset the last PvP time to now.
        Assert.InRange(dropped.rank, 401, 400 + 3 * 39);
        Assert.True(DateTime.FromBinary(dropped.lastPvpTime) > DateTime.Now.AddMinutes(-1));

        data.rank = 1500;
        PlayerPrefs.SetString("rankData", data.SerializeToString());
        TestGame.SetStatic(typeof(PvpRankServer), "_instance", null);
        // A saved rank of 1500, past 1000, comes back unchanged.
        Assert.Equal(1500, PvpRankServer.Instance.rankData.rank);

        // Data that does not decode is rebuilt: a list of 50, a rank from 200 to 899, and the next
        // refresh more than six days ahead.
        PlayerPrefs.SetString("rankData", "not base64");
        TestGame.SetStatic(typeof(PvpRankServer), "_instance", null);
        var rebuilt = PvpRankServer.Instance.rankData;
        Assert.Equal(50, rebuilt.RankList.Count);
        Assert.InRange(rebuilt.rank, 200, 899);
        Assert.True(rebuilt.nextRefushTime > DateTime.Now.AddDays(6).Ticks);
    }

    [Fact]
    public void RankDataRoundTripsAndUndecodableDataGivesNull()
    {
        var data = new RankData { RankList = new List<RankInfo> { new RankInfo { name = "A", icon = 2, nameIdx = 7 } }, rank = 42, lastPvpTime = 5, nextRefushTime = 9 };
        var back = RankData.Deserialize(data.SerializeToString());
        Assert.Equal((42, 5L, 9L), (back.rank, back.lastPvpTime, back.nextRefushTime));
        Assert.Equal(("A", 2, 7), (back.RankList[0].name, back.RankList[0].icon, back.RankList[0].nameIdx));
        // Five arbitrary bytes give null rather than an exception.
        Assert.Null(RankData.Deserialize(new byte[] { 1, 2, 3, 4, 5 }));
    }

    [Fact]
    public void PvpScoresClampReplaceWithinADriftAndBreakTies()
    {
        var info = new PvpUserInfo();
        // A too-soon start and a miss at zero leave the score at 0, not below it.
        info.me.ToSoon();
        info.me.Miss();
        Assert.Equal(0, info.me.totalScore);
        info.me.BeginDrift();
        // Scores inside one drift replace each other rather than add, so 5, 8 and 9 give 9. The
        // Drift(4) after EndDrift leaves it at 9.
        info.me.Drift(5);
        info.me.Drift(8);
        info.me.EndDrift(9);
        info.me.Drift(4);
        Assert.Equal(9, info.me.driftScore);

        info.other.driftScore = 1;
        // With 9 against 1, breaking the tie leaves the player at 9 and the other at 0.
        info.DontHitTie();
        Assert.Equal((9, 0), (info.me.driftScore, info.other.driftScore));
        Assert.True(info.IsMeWin());

        var tied = new PvpUserInfo();
        // A 0 to 0 round gives the player 1 point and the win.
        tied.DontHitTie();
        Assert.Equal(1, tied.me.driftScore);
        Assert.True(tied.IsMeWin());

        var clamped = new PvpUserInfo();
        clamped.me.Miss();
        clamped.other.driftScore = 2;
        clamped.other.Miss();
        clamped.DontHitTie();
        Assert.True(clamped.IsMeWin());
    }
}
