/*
 * Plays each of the game's jobs end to end through a Scene that TestGame builds, the way a player
 * would. A test clicks named buttons, presses and releases the touch, and steps frames with Wait.
 * It then checks panel texts, DataModel fields and car positions. Every test starts from
 * TestGame.Start, StartRun or WithPlayerName, so the singletons, the Schedule list and the
 * PlayerPrefs file begin empty. ProgressSurvivesARestart is the one test that calls Restart, which
 * keeps that file. Fixed distances such as 60.5, 77.5, 85 or 530 depend on the area layout that
 * the default start builds, and they reach it through DriveTo and PlayClean.
 */
using BelriniaEA;
using FluffyUnderware.Curvy;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One test a job of the game, played through the host's scene as a player would.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Stores a PVP name with icon 1 up front, so that the matchmaking and race tests below find a
    /// player name already saved when they enter PVP.
    /// </summary>
    static Scene WithPlayerName()
    {
        var s = TestGame.Start();
        s.gameMgr.SavePvpName("Racer", 1);
        return s;
    }

    [Fact]
    public void StartShowsTheMenuWithTheCarLoopingTheTrack()
    {
        var s = TestGame.Start();
        // Carriage returns are stripped so the expected block matches whether the screen text uses
        // CRLF or LF line ends; a fresh prefs file starts at 0 coins.
        Assert.Contains("[PanelMain]\n  coin: 0", s.ScreenText().Replace("\r", string.Empty));
        // On a fresh start the sound setting is on, so the menu's sound icon shows the on sprite.
        Assert.Same(s.panelMain.soundOn.sprite, s.panelMain.sound.sprite);
        Assert.Same(s.gameMgr.carDataList[0], s.carMgr.GetCar());
        // Parks the car 5 units before the end of the track. After one second it sits between 4
        // and 6, so it has wrapped past the end onto the start: Length − 5 plus about 10 units
        // gives about 5 on the next lap.
        s.carMgr.AbsolutePosition = s.track.Length - 5;
        s.Wait(1f);
        Assert.InRange(s.carMgr.AbsolutePosition, 4f, 6f);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void SoundButtonTogglesTheSettingTheVolumeAndTheIcon()
    {
        var s = TestGame.Start();
        // One click turns the setting, the listener volume and the icon all off together, and the
        // second click brings the volume back to 1.
        s.Click("btn_sound");
        Assert.False(DataModel.Instance.isAudioOn);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Same(s.panelMain.soundOff.sprite, s.panelMain.sound.sprite);
        s.Click("btn_sound");
        Assert.Equal(1f, AudioListener.volume);
    }

    [Fact]
    public void ARunCountsDownThenScoresAPerfectDriftAndTooSoonCostsALife()
    {
        var s = TestGame.Start();
        s.Click("btn_play");
        // During the countdown Down returns false, so touches are not accepted until GO.
        Assert.False(s.Down());
        // 2.05 s in, the countdown shows "2", and "GO" appears after 4.05 s, the same wait that
        // StartRun uses.
        s.Wait(2.05f);
        Assert.Equal("2", s.panelGameing.text.text);
        s.Wait(2f);
        Assert.Equal("GO", s.panelGameing.text.text);
        Assert.Equal(4, s.driftAreaMgr.show.Count);

        // A press and release with no area under the car counts as too soon and drops the lives
        // from 3 to 2.
        s.Down();
        s.Up();
        Assert.True(s.panelGameing.txt_toosoon.activeSelf);
        Assert.Equal("2", s.panelGameing.num_life.text);

        var smoke = s.gameMgr.carDataList[0].effectSmoke;
        // The smoke is still off at 59 and turns on while holding at 60.5, so the first area
        // starts between those distances.
        TestGame.DriveTo(s, 59f);
        Assert.False(smoke.activeSelf);
        TestGame.DriveTo(s, 60.5f);
        s.Down();
        Assert.True(smoke.activeSelf);
        TestGame.DriveTo(s, 77.5f);
        // Releasing at 77.5 gives a perfect drift and a score of 16 to 17. The earlier too-soon
        // tap cost a life but no score, and this release leaves the lives untouched.
        s.Up();
        Assert.True(s.panelGameing.txt_perfect.activeSelf);
        Assert.InRange(int.Parse(s.panelGameing.totalscore.text), 16, 17);
        Assert.Equal("2", s.panelGameing.num_life.text);
        s.Wait(0.5f);
        // Half a second after the release the camera pitch reaches 20 degrees, compared to one
        // decimal place.
        Assert.Equal(20f, s.carMgr.camerRotate.transform.localEulerAngles.x, 1);
    }

    [Fact]
    public void LosingAllLivesEndsTheRunWithTheCoinsEarned()
    {
        var s = TestGame.StartRun();
        TestGame.PlayClean(s, 85f);
        var score = int.Parse(s.panelGameing.totalscore.text);
        Assert.True(score > 0);
        // Three too-soon taps take the lives from 3 to 0, which ends the run.
        for (int i = 0; i < 3; i++)
        {
            s.Down();
            s.Up();
        }
        Assert.True(s.panelGameOver.gameObject.activeSelf);
        Assert.False(s.panelGameing.gameObject.activeSelf);
        Assert.Equal("Out of lives", s.panelGameOver.whyText.text);
        Assert.Equal("+" + score, s.panelGameOver.coinTxt.text);
        // Coins and the best score both start at 0, so after one run both equal the run's score.
        Assert.Equal((score, score), (DataModel.Instance.coin, DataModel.Instance.maxScore));
        s.Click("btn_restart");
        Assert.True(s.panelMain.gameObject.activeSelf);
        Assert.False(s.panelGameOver.gameObject.activeSelf);
    }

    [Fact]
    public void ReviveAfterTheRewardVideoRefillsLivesAndTheRunGoesOn()
    {
        var s = TestGame.StartRun();
        // Driving cleanly to 530 gives a score of at least 200, the amount at which the game-over
        // panel offers the revive timer instead of the restart button.
        TestGame.PlayClean(s, 530f);
        var score = int.Parse(s.panelGameing.totalscore.text);
        Assert.True(score >= 200);
        for (int i = 0; i < 3; i++)
        {
            s.Down();
            s.Up();
        }
        Assert.True(s.panelGameOver.timeNode.activeSelf);
        var stoppedAt = s.carMgr.AbsolutePosition;
        // The revive button plays the reward video. The 0.2 s wait lets the run resume before the
        // lives are checked.
        s.Click("btn_revive");
        s.Wait(0.2f);
        Assert.True(s.panelGameing.gameObject.activeSelf);
        Assert.Equal("3", s.panelGameing.num_life.text);
        s.Wait(1f);
        // One second after the revive, the car has moved 9 to 12 units past the point where it
        // stopped, so it is back at run speed.
        Assert.InRange(s.carMgr.AbsolutePosition, stoppedAt + 9f, stoppedAt + 12f);
        // The coins still equal this run's score, so reviving did not charge any coins.
        Assert.Equal(score, DataModel.Instance.coin);
    }

    [Fact]
    public void ShopBrowsesUnlocksAndKeepsTheLastUnlockedCarViewed()
    {
        var s = TestGame.Start();
        s.Click("btn_shop");
        // Waits one 0.02 s frame, the step the schedule test measures as 50 updates per second,
        // before the car items are clicked.
        s.Wait(0.02f);
        s.Click("car_item", 1);
        // Car 1 lists 4 lives, +10% speed, a price of 500 and 0 of 3 ads watched.
        Assert.Equal(("4", "+10%", "500", "0/3"), (s.panelShop.carLife.text, s.panelShop.carSpeed.text, s.panelShop.btn_coin_text.text, s.panelShop.btn_ads_text.text));
        Assert.True(s.Drag(100));
        // A 100-unit drag turns the shown car to a yaw of 340 degrees.
        Assert.Equal(340f, s.carMgr.GetCar().transform.localEulerAngles.y, 1);

        // The test-coin button grants 1000, since buying the 500 car leaves 500 out of a start of
        // 0.
        s.Click("btn_testcoin");
        s.Click("btn_coin");
        Assert.True(DataModel.Instance.isCarUnlock(1));
        Assert.Equal(500, DataModel.Instance.coin);

        s.Click("car_item", 2);
        // Five watches cover car 2's ad requirement, so the next ads click unlocks it.
        for (int i = 0; i < 5; i++)
        {
            s.Click("btn_testwatch");
        }
        s.Click("btn_ads");
        Assert.True(DataModel.Instance.isCarUnlock(2));

        // Car 3 is still locked. Closing the shop while it is shown keeps car 2, the last unlocked
        // car viewed, and applies car 2's 5 lives.
        s.Click("car_item", 3);
        s.Click("btn_close");
        Assert.Same(s.gameMgr.carDataList[2], s.carMgr.GetCar());
        Assert.Equal(5, s.gameMgr.LIFE_MAX);
        Assert.True(s.evnirmentLight.enabled);
    }

    [Fact]
    public void PvpEntryChecksChancesAndNetworkThenAsksForANameAndIcon()
    {
        var s = TestGame.Start();
        var tip = s.panelMain.tips.transform.GetChild(0).GetComponent<Text>();
        // With no chances left, the limit message appears before the network is even checked.
        DataModel.Instance.pvpTotalLeftTimes = 0;
        s.Click("btn_pvp");
        Assert.Equal("The limit of PVP chances has been reached today.", tip.text);
        DataModel.Instance.pvpTotalLeftTimes = 10;
        s.Network(false);
        s.Click("btn_pvp");
        Assert.Equal("The network is not available.", tip.text);
        s.Network(true);
        s.Click("btn_pvp");
        Assert.True(s.panelPvpSetting.gameObject.activeSelf);

        s.Click("icon_item", 2);
        // A name of only spaces is refused: the panel's animator runs, and playerName stays empty.
        s.Type("input_name", "   ");
        s.Click("btn_save");
        Assert.True(s.panelPvpSetting.animator.enabled);
        Assert.Equal(string.Empty, DataModel.Instance.playerName);

        s.Type("input_name", "Racer");
        s.Click("btn_save");
        // A real name saves the name together with the icon picked before, closes the setting
        // panel and starts matching.
        Assert.Equal(("Racer", 2), (DataModel.Instance.playerName, DataModel.Instance.playerIcon));
        Assert.False(s.panelPvpSetting.gameObject.activeSelf);
        Assert.Equal("Matching...", s.panelPvpMatch.tile.text);
    }

    [Fact]
    public void MatchmakingFindsAnOpponentWithinTwelveSecondsAndStartsTheRace()
    {
        var s = WithPlayerName();
        s.Click("btn_pvp");
        Assert.Equal("Racer", s.panelPvpMatch.nameMe.text);
        int frames = 0;
        // Steps frame by frame until the match panel reads "Matched", capped at 1000 frames so a
        // match that never comes fails the range check instead of hanging.
        while (s.panelPvpMatch.tile.text != "Matched" && frames < 1000)
        {
            Engine.Step(Scene.STEP);
            frames++;
        }
        // Frames times the step gives the elapsed time. The 12.1 bound leaves one frame of
        // rounding above 12 s.
        Assert.InRange(frames * Scene.STEP, 3f, 12.1f);
        var opponent = s.panelPvpMatch.nameOther.text;
        Assert.Contains(DataModel.Instance.allUsers.Values, u => u.name == opponent);

        // About one second after the match, the match panel closes and the race starts with the AI
        // car shown.
        s.Wait(1.05f);
        Assert.False(s.panelPvpMatch.gameObject.activeSelf);
        Assert.True(s.gameMgr.pvp_run);
        Assert.Equal(opponent, s.panelGameing.nodeOther.transform.Find("name").GetComponent<Text>().text);
        Assert.True(s.carMgrAI.carData.gameObject.activeInHierarchy);
        // Entering the race spent one chance from the fresh total, leaving 9.
        Assert.Equal(9, DataModel.Instance.pvpTotalLeftTimes);
    }

    [Fact]
    public void APvpRaceScoresBothCarsLiveAndTheClockEndsItOnce()
    {
        var s = WithPlayerName();
        // Calling StartPvp directly skips matchmaking; the 4.05 s wait covers the countdown.
        s.gameMgr.ChangeCar(0, true);
        s.gameMgr.StartPvp();
        s.Wait(4.05f);
        TestGame.PlayClean(s, 125f);
        // The 0.1 s wait lets the score label catch up with the player's total before the two are
        // compared.
        s.Wait(0.1f);
        var me = s.panelGameing.nodeMe.transform.Find("score").GetComponent<Text>();
        Assert.Equal(s.gameMgr.pvpUsersInfo.me.totalScore.ToString(), me.text);
        Assert.True(s.gameMgr.pvpUsersInfo.me.totalScore > 30);
        // The opponent scores on its own during the race.
        Assert.True(s.gameMgr.pvpUsersInfo.other.totalScore > 0);
        // The race clock, shown as mm:ss, still has a bit over one minute left.
        Assert.Matches("^01:0[0-9]$", s.panelGameing.num_time.text);

        // Waiting 66 s more runs the clock out. The race ends once: the played count goes to 1,
        // and no second chance is spent.
        s.Wait(66f);
        Assert.True(s.panelPvpGameOver.gameObject.activeSelf);
        Assert.False(s.gameMgr.pvp_run);
        Assert.Equal(9, DataModel.Instance.pvpTotalLeftTimes);
        Assert.Equal(1, DataModel.Instance.pvpPlayedTimes);
    }

    [Fact]
    public void PvpResultShowsBothBreakdownsAndPopsTheRankChange()
    {
        var s = WithPlayerName();
        PvpRankServer.Instance.rankData.rank = 400;
        var info = s.gameMgr.pvpUsersInfo;
        // Sets up both results by hand. The player has 30 drift points and one too-soon, which
        // costs 3, so the score is 27. The opponent has 10 drift points and one miss, which costs
        // 5, so the score is 5.
        info.me.driftScore = 30;
        info.me.ToSoon();
        info.other.driftScore = 10;
        info.other.Miss();
        s.gameMgr.pvp_run = true;
        s.gameMgr.OnPvpFinish();

        var me = s.panelPvpGameOver.meNode.transform;
        var other = s.panelPvpGameOver.otherNode.transform;
        Assert.Equal(("27", "+30", "-3"), (me.Find("score").GetComponent<Text>().text, me.Find("driftval").GetComponent<Text>().text, me.Find("toosoonval").GetComponent<Text>().text));
        Assert.Equal(("5", "-5"), (other.Find("score").GetComponent<Text>().text, other.Find("missval").GetComponent<Text>().text));
        // 27 beats 5, so the win mark shows, and the rank of 400 rises by between 1 and 19.
        Assert.True(s.panelPvpGameOver.win.activeSelf);
        var rank = PvpRankServer.Instance.rankData.rank;
        Assert.InRange(rank, 381, 399);

        s.Wait(1.05f);
        Assert.True(s.panelPvpRankChange.gameObject.activeSelf && s.panelPvpRankChange.up.activeSelf);
        Assert.Equal(rank.ToString(), s.panelPvpRankChange.rank.text);
        // The rank-change popup shows the new rank and the gain, which is 400 minus the new rank.
        Assert.Equal((400 - rank).ToString(), s.panelPvpRankChange.up.transform.GetChild(0).GetComponent<Text>().text);
        s.Click("btn_restart");
        Assert.True(s.panelMain.gameObject.activeSelf);
    }

    [Fact]
    public void RankingBoardShowsOwnRankAndBuildsFiftyRowsWithMedals()
    {
        var s = TestGame.Start();
        // Any rank above 1000 is shown as "1000+".
        PvpRankServer.Instance.rankData.rank = 1200;
        s.Click("btn_rank");
        Assert.Equal("1000+", s.panelPvpRank.rankStr.text);
        // The 1.1 s wait lets the list build its 50 rows. The 5000 content height works out to 100
        // per row.
        s.Wait(1.1f);
        var rows = s.panelPvpRank.scorellContent.transform;
        Assert.Equal(50, rows.childCount);
        Assert.Equal(5000f, ((RectTransform)rows).sizeDelta.y);
        var first = rows.GetChild(0);
        // Row 1 shows the rank1 medal with no number. Row 4 shows the plain number with its medal
        // hidden.
        Assert.Same(s.panelPvpRank.rank1, first.Find("rank").GetChild(0).GetComponent<Image>().sprite);
        Assert.Equal(string.Empty, first.Find("rank").GetComponent<Text>().text);
        var fourth = rows.GetChild(3).Find("rank");
        Assert.Equal("4", fourth.GetComponent<Text>().text);
        Assert.False(fourth.GetChild(0).gameObject.activeSelf);
        Assert.Equal(PvpRankServer.Instance.rankData.RankList[49].name, rows.GetChild(49).Find("name").GetComponent<Text>().text);
    }

    [Fact]
    public void ProgressSurvivesARestart()
    {
        var s = TestGame.Start();
        // Builds up progress: sound off, car 1 bought for 500 of the 1000 test coins, one ad
        // watched for car 2, a name with icon 3, one PVP chance used, and a score of 77.
        s.Click("btn_sound");
        s.Click("btn_shop");
        s.Wait(0.02f);
        s.Click("btn_testcoin");
        s.Click("car_item", 1);
        s.Click("btn_coin");
        s.Click("car_item", 2);
        s.Click("btn_testwatch");
        s.Click("btn_close");
        s.gameMgr.SavePvpName("Racer", 3);
        DataModel.Instance.UsePvpTimes();
        DataModel.Instance.curScore = 77;

        s = TestGame.Restart();
        var dm = DataModel.Instance;
        // Setting curScore to 77 is enough for maxScore to come back as 77 after the relaunch.
        Assert.Equal((500, 77, false), (dm.coin, dm.maxScore, dm.isAudioOn));
        Assert.True(dm.isCarUnlock(1));
        Assert.Equal(1, dm.WatchVideoCount(2));
        // One use of UsePvpTimes leaves 2 free chances and 9 in total.
        Assert.Equal((2, 9), (dm.pvpFreeLeftTimes, dm.pvpTotalLeftTimes));
        Assert.Equal(("Racer", 3), (dm.playerName, dm.playerIcon));
        // The saved icon index 3 is applied again to the player's PVP info on the next launch.
        Assert.Same(s.gameMgr.iconList[3], s.gameMgr.pvpUsersInfo.me.icon);
        Assert.Same(s.panelMain.soundOff.sprite, s.panelMain.sound.sprite);
    }

    [Fact]
    public void LabelsFollowTheLanguageSwitchAndADestroyedOneIsDropped()
    {
        var s = TestGame.Start();
        var play = s.localizedTexts[0].GetComponent<Text>();
        var road = s.roadSign.GetComponent<TextMesh>();
        var logo = s.logo.GetComponent<Image>();
        Assert.Equal(("PLAY", "DRIFT", "Localization/English/logo"), (play.text, road.text, logo.sprite.texture.name));

        s.Language("Arabic");
        // The labels take their Arabic forms as returned by LocalizedArabicText, and the logo
        // switches to the Arabic texture.
        Assert.Equal(SolroVex.Localization.LocalizedArabicText("العب"), play.text);
        Assert.Equal(SolroVex.Localization.LocalizedArabicText("انجراف"), road.text);
        Assert.Equal("Localization/Arabic/logo", logo.sprite.texture.name);
        // A panel activated after the switch still shows its title in Arabic.
        s.panelGameOver.gameObject.SetActive(true);
        Assert.Equal(SolroVex.Localization.LocalizedArabicText("انتهت اللعبة"), s.panelGameOver.title.GetComponent<Text>().text);

        var shop = s.localizedTexts[1].GetComponent<Text>();
        // Destroys the logo, the road sign and the shop label before switching back. Only the
        // label that is still alive changes to English; the destroyed ones keep their Arabic
        // values.
        Object.Destroy(s.logo.gameObject);
        Object.Destroy(s.roadSign.gameObject);
        Object.Destroy(shop.gameObject);
        s.Language("English");
        Assert.Equal("PLAY", play.text);
        Assert.Equal("Localization/Arabic/logo", logo.sprite.texture.name);
        Assert.Equal(SolroVex.Localization.LocalizedArabicText("انجراف"), road.text);
        Assert.Equal(SolroVex.Localization.LocalizedArabicText("المتجر"), shop.text);
    }

    [Fact]
    public void DebugLogKeepsTheLastCharactersAndLaysThemOut()
    {
        var s = TestGame.Start();
        var line = new string('x', 999);
        for (int i = 0; i < 20; i++)
        {
            DebugLog.Instance.Log(i + line);
        }
        s.Wait(0.02f);
        Assert.Equal(16026, GUILayout.lastLabel.Length);
        Assert.StartsWith("4x", GUILayout.lastLabel);
        Assert.EndsWith("19" + line + "\n", GUILayout.lastLabel);
        // The log is laid out in an area starting at y 960, 1080 wide and 960 tall.
        Assert.Equal(new Rect(0, 960, 1080, 960), GUILayout.area);
    }

    /// <summary>
    /// A schedule item that counts its updates and adds up the frame times. On each update it
    /// unregisters drop.
    /// </summary>
    class Counter : ScheduleItemBase
    {
        public int calls;
        public float total;
        public ScheduleItemBase drop;

        public override void Update(float dt)
        {
            calls++;
            total += dt;
            Schedule.UnRegister(drop);
        }
    }

    [Fact]
    public void ScheduleUpdatesEachRegisteredItemEveryFrame()
    {
        var s = TestGame.Start();
        var counter = new Counter();
        var dropped = new Counter();
        counter.drop = dropped;
        s.Wait(1f);
        // Constructing a Counter is enough to register it: one second gives 50 updates whose times
        // sum to 1 within 3 decimals.
        Assert.Equal(50, counter.calls);
        Assert.Equal(1f, counter.total, 3);
        // The dropped counter is updated once and then no more, so unregistering from inside
        // Update takes effect by the next frame.
        Assert.Equal(1, dropped.calls);
        Assert.Empty(Engine.errors);

        // A counter that only a weak reference points to is collected even though it was
        // registered, and a frame is stepped after the collection before checking.
        var orphan = Orphan();
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        s.Wait(0.02f);
        Assert.False(orphan.IsAlive);
    }

    /// <summary>
    /// NoInlining keeps the counter's only strong reference inside this call's frame, so the
    /// reference is gone by the time GC.Collect runs.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static System.WeakReference Orphan()
    {
        return new System.WeakReference(new Counter());
    }

    [Fact]
    public void SceneHelpersShakeTheCarBuildBlocksAndConnectTheTrack()
    {
        // With seed 3, the connection helper joins its segment to the first of its next segments,
        // and the block builder leaves some cubes active and some inactive.
        var s = TestGame.Start(3);
        var segment = s.connHelpper.GetComponent<CurvySplineSegment>();
        Assert.Contains(s.connHelpper.nextList[0], segment.Connections);
        Assert.Contains(s.cubes, c => !c.gameObject.activeSelf);
        Assert.Contains(s.cubes, c => c.gameObject.activeSelf);

        var body = s.carMgr.GetCar().body.transform;
        s.Wait(0.06f);
        var tilt = body.localEulerAngles.x;
        // After three frames the body tilts by no more than 0.15 degrees either way. Euler angles
        // run from 0 to 360, so a small negative tilt reads just below 360.
        Assert.True(tilt > 0f && (tilt <= 0.15f || tilt >= 359.85f));
    }
}
