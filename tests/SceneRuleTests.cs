/*
 * Checks the gameplay rules through the same Scene. These cover how press and release timing
 * around areas and lines changes lives, score and combo, and how the PVP stop line slows both
 * cars. They also cover the order in which areas are revealed, and the rules of the playing panel,
 * the shop and the game-over panel. Positions come from TestGame.From, To and At, which multiply
 * the path config's fractions by the track length, so the checks follow the layout rather than
 * fixed distances. Reveal and AssertRevealed work as a pair: Reveal collects the areas that the
 * area manager shows, and AssertRevealed matches that list against the config in order.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the game's jobs rest on, driven through the scene: touches, buttons and frames.
/// </summary>
public class SceneRuleTests
{
    [Fact]
    public void EarlyReleaseEndsTheDriftWhileLateReleaseAndMissCostALifeAndALineTapClearsTheLine()
    {
        var scene = TestGame.StartRun();
        var p = scene.panelGameing;

        // Pressing 1 unit into area 0 and letting go 10 units in ends the drift early. The drift
        // score and sound stop, no perfect or combo shows, and the points earned so far stay.
        TestGame.DriveTo(scene, TestGame.From(scene, 0) + 1f);
        Assert.True(scene.Down());
        TestGame.DriveTo(scene, TestGame.From(scene, 0) + 10f);
        scene.Up();
        Assert.False(p.driftscore.gameObject.activeSelf);
        Assert.False(scene.carMgr.driftAudio.activeSelf);
        Assert.False(p.txt_perfect.activeSelf || p.txt_combo.activeSelf || p.num_combo.gameObject.activeSelf);
        Assert.NotEqual("0", p.totalscore.text);
        // After passing 3 units beyond area 0's end there is still no too-late or miss, and all 3
        // lives remain.
        TestGame.DriveTo(scene, TestGame.To(scene, 0) + 3f);
        Assert.Equal("3", p.num_life.text);
        Assert.False(p.txt_toolate.activeSelf || p.txt_miss.activeSelf);

        TestGame.DriveTo(scene, TestGame.From(scene, 1) + 1f);
        Assert.True(scene.Down());
        // Holding 2.5 units past the end of area 1 counts as too late while the touch is still
        // down, and costs a life.
        TestGame.DriveTo(scene, TestGame.To(scene, 1) + 2.5f);
        Assert.True(p.txt_toolate.activeSelf);
        Assert.Equal("2", p.num_life.text);
        scene.Up();

        // The hit effects are hidden first, so the check below only sees an effect the tap itself
        // turned on.
        foreach (var effect in scene.carMgr.hitLineEffect)
        {
            effect.SetActive(false);
        }
        TestGame.DriveTo(scene, TestGame.At(scene, 2) - 0.3f);
        var line = scene.driftAreaMgr.show.Find(a => a.isLine);
        Assert.True(scene.Down());
        Assert.DoesNotContain(line, scene.driftAreaMgr.show);
        Assert.True(scene.carMgr.hitLineEffect[0].activeSelf);
        TestGame.DriveTo(scene, TestGame.At(scene, 2) + 3f);
        Assert.Equal("2", p.num_life.text);

        // Driving through area 3 without a press is a miss and takes the lives to 1.
        TestGame.DriveTo(scene, TestGame.To(scene, 3) + 2.5f);
        Assert.True(p.txt_miss.activeSelf);
        Assert.Equal("1", p.num_life.text);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void TwoCleanDriftsKeepAComboAndALateEntryLosesIt()
    {
        var scene = TestGame.StartRun();
        var p = scene.panelGameing;

        // Area 0 and area 1 are driven cleanly; the test then waits 0.3 s before checking.
        TestGame.DriftClean(scene, 0);
        Assert.True(p.txt_perfect.activeSelf);
        TestGame.DriftClean(scene, 1);
        scene.Wait(0.3f);
        Assert.True(p.num_combo.gameObject.activeSelf);
        // The shown number runs one behind the combo: two clean drifts show "1", just as
        // SetCombo(3) shows "2" below.
        Assert.Equal("1", p.num_combo.text);
        TestGame.DriftClean(scene, 2);

        // Pressing 2.5 units after area 3 starts loses the combo and hides its number, but keeps
        // all 3 lives.
        TestGame.DriveTo(scene, TestGame.From(scene, 3) + 2.5f);
        Assert.True(p.txt_combolsot.activeSelf);
        Assert.False(p.num_combo.gameObject.activeSelf);
        Assert.Equal("3", p.num_life.text);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void PvpStopLineSlowsBothCarsToAStopAndEndsTheRaceOnce()
    {
        var scene = TestGame.Start(1);
        var data = DataModel.Instance;
        // The name is set directly, so StartPvp can run without the setting panel; the 4 s wait
        // covers the countdown.
        data.playerName = "Me";
        scene.gameMgr.ChangeCar(0, true);
        float initial = data.GetCarCfg(0).speed;
        scene.gameMgr.StartPvp();
        scene.Wait(4f);

        var cfgs = scene.pathEffectArea.cfgs;
        int stop = cfgs.FindIndex(c => c.type == PathEffectRegion.RegionType.stopLine);
        // Every config before the stop line is driven cleanly so that the stop line gets revealed.
        // The car is then parked at the line's leading edge, half a line width before its center.
        for (int i = 0; i < stop; i++)
        {
            TestGame.DriftClean(scene, i);
        }
        Assert.True(scene.driftAreaMgr.stopLineObj.activeSelf, "the stop line was never revealed");
        TestGame.DriveTo(scene, TestGame.At(scene, stop) - PathEffectRegion.lineWidth * 0.5f);
        float stopAt = scene.carMgr.AbsolutePosition;

        float last = initial;
        float lastAI = initial;
        // Over 50 frames (one second) neither car's speed ever rises. The player's car is still at
        // 90–100% after the first frame, about half speed after the 25th, and both are under 5% at
        // the end.
        for (int i = 0; i < 50; i++)
        {
            Engine.Step(Scene.STEP);
            float speed = scene.carMgr.Speed;
            Assert.True(speed <= last && scene.carMgrAI.Speed <= lastAI, "a speed rose");
            last = speed;
            lastAI = scene.carMgrAI.Speed;
            if (i == 0)
            {
                Assert.InRange(speed, initial * 0.9f, initial);
            }
            if (i == 24)
            {
                Assert.InRange(speed, initial * 0.4f, initial * 0.6f);
            }
        }
        Assert.True(last < initial * 0.05f && lastAI < initial * 0.05f);
        scene.Wait(0.2f);
        Assert.False(scene.carMgr.IsPlaying);
        // The car comes to rest within three quarters of a second's travel at full speed past the
        // line.
        Assert.InRange(scene.carMgr.AbsolutePosition, stopAt, stopAt + initial * 0.75f);
        Assert.True(scene.panelPvpGameOver.gameObject.activeSelf);

        // Twenty more seconds change nothing: one chance spent, one race played, so the finish ran
        // only once.
        scene.Wait(20f);
        Assert.Equal((2, 9), (data.pvpFreeLeftTimes, data.pvpTotalLeftTimes));
        Assert.Equal(1, data.pvpPlayedTimes);
        Assert.Empty(Engine.errors);
    }

    /// <summary>
    /// Lets the reveal fill up, then takes the oldest area away as a car would, recording each
    /// revealed area; the count never passes MaxShowCnt + 1.
    /// </summary>
    static List<(float from, float to, bool line, int idx, bool stop)> Reveal(Scene scene)
    {
        var mgr = scene.driftAreaMgr;
        var got = new List<(float, float, bool, int, bool)>();
        scene.Wait(1f);
        // One second of reveal fills the shown list to MaxShowCnt + 1.
        Assert.Equal(mgr.MaxShowCnt + 1, mgr.show.Count);
        int before = 0;
        for (int i = 0; i < 20; i++)
        {
            // Starts from the index before, so each round records only the areas appended since
            // the last round. The entries left after the oldest is removed have already been
            // recorded.
            for (int k = before; k < mgr.show.Count; k++)
            {
                var a = mgr.show[k];
                got.Add((a.from, a.to, a.isLine, a.idx, a.isStop));
            }
            if (mgr.show.Count > 0)
            {
                var oldest = mgr.show[0];
                // Removing the oldest area and handing it back to the pool plays the part of the
                // car passing it.
                mgr.show.RemoveAt(0);
                mgr.BackToCahce(oldest);
            }
            before = mgr.show.Count;
            scene.Wait(0.3f);
            Assert.InRange(mgr.show.Count, 0, mgr.MaxShowCnt + 1);
        }
        return got;
    }

    static void AssertRevealed(Scene scene, List<(float from, float to, bool line, int idx, bool stop)> got, bool pvp)
    {
        // Areas are expected to span From to To. Lines and the stop line are expected to span one
        // line width centered on At. Every check allows 0.01 either way.
        float w = PathEffectRegion.lineWidth;
        int n = 0;
        int lineNo = 0;
        var cfgs = scene.pathEffectArea.cfgs;
        for (int i = 0; i < cfgs.Count; i++)
        {
            var type = cfgs[i].type;
            // Outside PVP the stop line is never revealed, so its config is skipped and not
            // matched.
            if (type == PathEffectRegion.RegionType.stopLine && !pvp)
            {
                continue;
            }
            var a = got[n++];
            bool area = type == PathEffectRegion.RegionType.area;
            float from = area ? TestGame.From(scene, i) : TestGame.At(scene, i) - w * 0.5f;
            float to = area ? TestGame.To(scene, i) : from + w;
            Assert.InRange(a.from, from - 0.01f, from + 0.01f);
            Assert.InRange(a.to, to - 0.01f, to + 0.01f);
            Assert.Equal(type == PathEffectRegion.RegionType.stopLine, a.stop);
            if (type == PathEffectRegion.RegionType.stopLine)
            {
                // Nothing after the stop line is revealed, so matching stops there.
                break;
            }
            Assert.Equal(type == PathEffectRegion.RegionType.line, a.line);
            if (a.line)
            {
                // Lines carry an index that counts 1, 2, 3 and so on in track order.
                Assert.Equal(++lineNo, a.idx);
            }
        }
        // The counts must agree, so nothing was revealed beyond the configs matched above. There
        // are 4 lines on a single run, but 3 in PVP, where the stop line comes before the fourth.
        Assert.Equal(n, got.Count);
        Assert.Equal(pvp ? 3 : 4, lineNo);
    }

    [Fact]
    public void AreasAreRevealedInOrderFewAtATimeWithTheStopLineOnlyInPvp()
    {
        var scene = TestGame.Start(1);
        scene.Click("btn_play");
        // The cars are paused so that only Reveal takes areas away, never driving.
        scene.carMgr.Pause();
        AssertRevealed(scene, Reveal(scene), false);
        Assert.False(scene.driftAreaMgr.stopLineObj.activeSelf);

        scene.gameMgr.BackToMenu();
        scene.gameMgr.ChangeCar(0, true);
        scene.gameMgr.StartPvp();
        scene.carMgr.Pause();
        scene.carMgrAI.Pause();
        AssertRevealed(scene, Reveal(scene), true);
        Assert.True(scene.driftAreaMgr.stopLineObj.activeSelf);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void PanelGameingShowsComboPvpClockAndBoostsOnlyOnAFullGauge()
    {
        var scene = TestGame.Start(1);
        var p = scene.panelGameing;
        scene.Click("btn_play");
        scene.carMgr.Pause();
        // Waits 5.2 s to get past the countdown before driving the panel directly.
        scene.Wait(5.2f);

        p.SetCombo(1);
        Assert.True(p.txt_perfect.activeSelf);
        p.SetCombo(3);
        Assert.True(p.num_combo.gameObject.activeSelf);
        scene.Wait(0.3f);
        Assert.Equal("2", p.num_combo.text);
        // Repeating the same combo value leaves the moving number hidden, and a combo of 0 hides
        // the number.
        p.SetCombo(3);
        Assert.False(p.num_comboMove.gameObject.activeSelf);
        p.SetCombo(0);
        Assert.False(p.num_combo.gameObject.activeSelf);

        p.SetPvpTimeMax(95);
        // 95 seconds shows as 01:35.
        Assert.Equal("01:35", p.num_time.text);

        float speed = DataModel.Instance.GetCarCfg(0).speed;
        // At 99 the boost button leaves the speed unchanged. At 100 it raises the speed to 1.5
        // times, which drops back within 3.1 s.
        p.SetN2(99);
        scene.Click("btn_n2");
        Assert.Equal(speed, scene.carMgr.Speed);
        p.SetN2(100);
        scene.Click("btn_n2");
        Assert.Equal(speed * 1.5f, scene.carMgr.Speed, 3);
        scene.Wait(3.1f);
        Assert.Equal(speed, scene.carMgr.Speed);
    }

    [Fact]
    public void ShopRefusesShortCoinsAndUnlocksByAdsOnlyOnceEnoughAreWatched()
    {
        var scene = TestGame.Start(1);
        var data = DataModel.Instance;
        // Sets the coins one short of car 1's price. The coin button is disabled, and calling
        // UnlockCarByCoin directly neither spends coins nor unlocks the car.
        data.coin = data.GetCarCfg(1).coin - 1;
        scene.Click("btn_shop");
        scene.Wait(0.1f);
        scene.Click("car_item", 1);
        var shop = scene.panelShop;

        Assert.False(shop.btn_coin.interactable);
        shop.UnlockCarByCoin();
        Assert.Equal(data.GetCarCfg(1).coin - 1, data.coin);
        Assert.False(data.isCarUnlock(1));

        int ads = data.GetCarCfg(1).ads;
        // Each ads click shows one ad and, 0.2 s later, adds one watch to the count and the label.
        // The car stays locked until the count reaches the requirement, and the next click then
        // unlocks it without spending coins.
        for (int i = 1; i <= ads; i++)
        {
            int shown = Ads.ShownCount;
            scene.Click("btn_ads");
            scene.Wait(0.2f);
            Assert.Equal(shown + 1, Ads.ShownCount);
            Assert.Equal(i, data.WatchVideoCount(1));
            Assert.Equal(i + "/" + ads, shop.btn_ads_text.text);
            Assert.False(data.isCarUnlock(1));
        }
        scene.Click("btn_ads");
        Assert.True(data.isCarUnlock(1));
        Assert.Equal("UNLOCKED", shop.btn_ads_text.text);
        Assert.Equal(data.GetCarCfg(1).coin - 1, data.coin);
    }

    [Fact]
    public void GameOverOffersReviveFrom200CoinsForFiveSecondsOnly()
    {
        var scene = TestGame.Start(1);
        var panel = scene.panelGameOver;
        panel.SetWhy("Out of lives", 99);
        // 99 coins offers only the restart button. 200 coins shows the revive timer instead, and
        // 4.5 s later it is still showing.
        panel.OnGameOver();
        Assert.True(panel.btn_restart.activeSelf);
        Assert.False(panel.timeNode.activeSelf);
        Assert.Equal("+99", panel.coinTxt.text);

        panel.SetWhy("Out of lives", 200);
        panel.OnGameOver();
        Assert.True(panel.timeNode.activeSelf);
        Assert.False(panel.btn_restart.activeSelf);
        scene.Wait(4.5f);
        Assert.True(panel.timeNode.activeSelf);
        // By 5.2 s the revive timer is gone and the restart button is back, so the revive window
        // ends between 4.5 and 5.2 s.
        scene.Wait(0.7f);
        Assert.True(panel.btn_restart.activeSelf);
        Assert.False(panel.timeNode.activeSelf);
    }
}
