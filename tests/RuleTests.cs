/*
 * Checks game rules mostly through the singletons rather than the screen: star counting, lock
 * cascades, storage merges, cloud strings, ghost save round trips, achievements, purchases, trial
 * timing, back navigation, deep links, the countdown and the lap clock. Times seeds best times
 * from strings such as Track1=6.5;Track3=6. Zigzag builds an input script that the tests expect to
 * finish Track3 in 6.56 s. Several tests open a second Session on the first one's SaveFolder to
 * prove a value survives a restart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MiniJSON;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Reads storage from the live SceneLoader, so it reflects whichever Session started last.
        /// </summary>
        static SceneStorage Storage(string scene) => SceneLoader.Instance.GetScene(scene).Storage;

        /// <summary>
        /// Splits on ';' then '=' and parses each time with the invariant culture, so 6.5 reads the
        /// same on every locale. A pair without '=' throws when pair[1] is read.
        /// </summary>
        static void Times(string times)
        {
            foreach (var pair in times.Split(';').Select(t => t.Split('=')))
                SceneLoader.Instance.SaveSceneStorage(pair[0], new SceneStorage { BestTime50 = float.Parse(pair[1], CultureInfo.InvariantCulture) });
        }

        /// <summary>
        /// Appends a 0.4 s steer left, a 0.4 s steer right and a 9 s wait to the given start
        /// commands.
        /// </summary>
        static string[] Zigzag(params string[] start) => start.Concat(new[] { "hold SteerLeft", "wait 0.4", "release SteerLeft", "hold SteerRight", "wait 0.4", "release SteerRight", "wait 9" }).ToArray();

        /// <summary>
        /// Stars are counted track by track and stop at the first track without a time, while
        /// AdStars add to the total only. For example, Track1=20 earns no stars but has a time, so
        /// counting reaches Track2=7.5 for three stars, and two ad stars make 5. Track1=7.5 with
        /// Track3=6 gives 2 because Track2 has no time.
        /// </summary>
        [Theory]
        [InlineData("Track1=6.5", 0, 3)]
        [InlineData("Track1=7.5;Track3=6", 0, 2)]
        [InlineData("Track1=20;Track2=7.5", 2, 5)]
        [InlineData("Track9=7.5;Track11=7.5;Track0=1", 0, 6)]
        public void StarsCountTargetsMetUntilATrackWithoutTime(string times, int adStars, int total)
        {
            new Session().Do("wait 2.5");
            Times(times);
            // Loads only AdStars into SaveGame. The sum over groups 0 to 2 must then equal the
            // total minus those ad stars.
            SaveGame.Instance.FromJson(new Dictionary<string, object> { { "AdStars", adStars } });
            Assert.Equal(total, SceneLoader.Instance.CalculateStarCount());
            Assert.Equal(total, SaveGame.Instance.TotalStars);
            Assert.Equal(total - adStars, Enumerable.Range(0, 3).Sum(SceneLoader.Instance.CalculateStarCountForGroup));
        }

        /// <summary>
        /// Expected screen lines are joined with '|'. A null info means the click should start
        /// loading instead of showing a message. With Track2=8.5 the gate shows 6 of 7 and Red Rock
        /// stays locked, while 7.5 on Track2 reaches 7, opens Red Rock and moves the next gate to
        /// 14.
        /// </summary>
        [Theory]
        [InlineData("Track1=20;Track2=7.5", "Pine Loop", "[TrackButton] 1. Coin Canyon 00:07.50 * * * (locked) (coins)|[TrackButton] 2. Pine Loop --- (locked)", "Info/InfoText: Get one star on the previous track")]
        [InlineData("Track1=6;Track2=8.5;Track3=9.5", "Red Rock", "StarGate/MissingStars: 06/07|[TrackButton] 3. Red Rock --- (locked)", "Info/InfoText: You need more stars")]
        [InlineData("Track1=6;Track2=7.5;Track3=9.5", "Red Rock", "[TrackButton] 3. Red Rock ---|StarGate/MissingStars: 07/14|[TrackButton] 4. Salt Flats --- (locked)", null)]
        public void LocksCascadeAndStarGatesHoldBackLaterTracks(string times, string track, string expected, string info)
        {
            var s = new Session();
            s.Do("wait 2.5");
            Times(times);
            var lines = s.ToTrackList().Split(Environment.NewLine);
            foreach (var line in expected.Split('|')) Assert.Contains(line, lines);
            var after = s.Do("click " + track, "wait 0.2", "screen");
            // IsLoading is true exactly when the click was accepted, so any locked case must leave
            // it false.
            Assert.Equal(info == null, SceneLoader.Instance.IsLoading);
            if (info != null) Assert.Contains(info, after);
        }

        /// <summary>
        /// Both merge paths keep the lower time and the higher reset count. A time of 0 is not
        /// taken as a best, but its resets still count, so merging 0 with 7 resets after (7.25, 6)
        /// gives (7.25, 7).
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MergesKeepTheLowestTimeAndTheMostResets(bool cloud)
        {
            new Session().Do("wait 0.5");
            var st = Storage("Track1");
            void Merge(float time, int resets)
            {
                // In the cloud string the time comes first and the resets third. JSON names the
                // same two fields.
                if (cloud) st.FromCloudString(time.ToString(CultureInfo.InvariantCulture) + ";0;" + resets);
                else st.FromJson(Json.Deserialize("{\"BestTime50\":" + time.ToString(CultureInfo.InvariantCulture) + ",\"Resets\":" + resets + "}") as Dictionary<string, object>);
            }
            Merge(8f, 5);
            Assert.Equal((8f, 5), (st.BestTime50, st.Resets));
            Merge(9f, 3);
            Assert.Equal((8f, 5), (st.BestTime50, st.Resets));
            Merge(7.25f, 6);
            Assert.Equal((7.25f, 6), (st.BestTime50, st.Resets));
            Merge(0f, 7);
            Assert.Equal((7.25f, 7), (st.BestTime50, st.Resets));
        }

        [Fact]
        public void CloudStringsRoundTripAndNeedThreeOrFourFields()
        {
            new Session().Do("wait 0.5");
            SceneLoader.Instance.SaveSceneStorage("Track1", new SceneStorage { BestTime50 = 6.25f, NoHit = true, Resets = 4, DevBeaten = true });
            Times("Track2=7.5");
            // ToJson runs under de-DE so the snapshot is built with a comma decimal culture, and a
            // fresh Session must still read back 6.25.
            var cloud = Session.InCulture("de-DE", SceneLoader.Instance.ToJson);
            new Session().Do("wait 0.5");
            SceneLoader.Instance.FromJson(cloud);
            var st = Storage("Track1");
            Assert.Equal((6.25f, true, 4, true), (st.BestTime50, st.NoHit, st.Resets, st.DevBeaten));
            Assert.Equal((7.5f, false, 0, false), (Storage("Track2").BestTime50, Storage("Track2").NoHit, Storage("Track2").Resets, Storage("Track2").DevBeaten));
            // The two-field and five-field strings change nothing. The three-field string 6;0;9
            // takes time 6 (below 6.25) and resets 9 (above 4), sets NoHit false and leaves
            // DevBeaten true.
            st.FromCloudString("5;0");
            st.FromCloudString("5;0;9;0;0");
            Assert.Equal((6.25f, true, 4, true), (st.BestTime50, st.NoHit, st.Resets, st.DevBeaten));
            st.FromCloudString("6;0;9");
            Assert.Equal((6f, false, 9, true), (st.BestTime50, st.NoHit, st.Resets, st.DevBeaten));
        }

        [Fact]
        public void GhostSamplesReadBackRoundedWithTheGoalFlag()
        {
            // Records a Track3 ghost with the zigzag, then reads it back in a new Session on the
            // same folder.
            var s = new Session(c => c.StartScene = "Track3");
            s.Do(Zigzag("wait 3.5"));
            var recorded = Storage("Track3").GhostData.ToList();
            new Session(c => c.SaveFolder = s.SaveFolder).Do("wait 0.5");
            var st = Storage("Track3");
            Assert.Equal(("Track3", 0, 6.56f), (st.GhostTrack, st.GhostCarId, st.GhostTime));
            Vector3 Round(Vector3 v) => new Vector3(Mathf.RoundToInt(v.x * 100) / 100f, Mathf.RoundToInt(v.y * 100) / 100f, Mathf.RoundToInt(v.z * 100) / 100f);
            Assert.Equal(recorded.Count, st.GhostData.Count);
            foreach (var (was, read) in recorded.Zip(st.GhostData))
            {
                // Keys are saved with three decimals, so a key of 1.23456 reads back as 1.235.
                Assert.Equal(float.Parse(was.Key.ToString("0.000", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), read.Key);
                // Positions and Euler angles are compared rounded to hundredths, and the last
                // sample must carry the inGoal flag.
                Assert.Equal(Round(was.Value.position), read.Value.position);
                Assert.Equal(Quaternion.Euler(Round(was.Value.rotation.eulerAngles)), read.Value.rotation);
                Assert.Equal(was.Value.inGoal, read.Value.inGoal);
            }
            Assert.True(st.GhostData.Values.Last().inGoal);
        }

        [Fact]
        public void StatsUnlockTheirOwnAchievementsAtTheGoal()
        {
            var s = new Session();
            s.Do("wait 2.5");
            // With these times, 15 NoHits and 2 TestDrive, the achieved flags after 0.1 s and the
            // saved Ach_1 plus Id flags must both read YYNYYYNNNN.
            Times("Track1=6;Track2=7;Track3=6.5;Track4=7;Track5=7.5");
            SceneLoader.Instance.CalculateStarCount();
            SaveGame.Instance.FromJson(new Dictionary<string, object> { { "NoHits", 15 }, { "TestDrive", 2 } });
            s.Do("wait 0.1");
            var all = AchievementController.Instance.Achievements;
            Assert.Equal("YYNYYYNNNN", string.Concat(all.Select(a => a.Achieved ? 'Y' : 'N')));
            Assert.Equal("YYNYYYNNNN", string.Concat(all.Select(a => GameDataController.Load<bool>("Ach_1" + a.Id) ? 'Y' : 'N')));
        }

        [Theory]
        [InlineData("click Cars", "Blue Bolt/Buy", "00111", 0)]
        [InlineData("click Cars", "UnlockAll", "00000", 0)]
        [InlineData("click Play|click Chapter3", "BuyChapter", "01111", 1)]
        [InlineData("click Shop", "PurchasePopup/NoAds", "01111", 0)]
        public void APurchaseUnlocksWhatItNamesOnlyOncePaid(string open, string buy, string locks, int chapter3)
        {
            var s = new Session();
            // The open argument may hold several commands split by '|', so the chapter case clicks
            // Play and then Chapter3 before buying.
            var steps = (open + "|wait 0.5|click " + buy + "|wait 0.5").Split('|');
            s.Do("wait 2.5");
            s.Do(steps);
            string Locks() => string.Concat(CarModifier.Instance.Cars.Select(c => c.IsLocked ? '1' : '0'));
            // Before PaysPurchases is set, the steps leave car locks at 01111 and Chap3 and
            // IAPDone at 0. Once paid, rerunning the steps unlocks only the named item, for
            // example 00111 for Blue Bolt. A new Session on the same folder sees the same values.
            Assert.Equal(("01111", 0, 0), (Locks(), SaveGame.Instance.Chap3, SaveGame.Instance.IAPDone));
            UnityPurchasing.PaysPurchases = true;
            s.Do(steps);
            Assert.Equal((locks, chapter3, 1), (Locks(), SaveGame.Instance.Chap3, SaveGame.Instance.IAPDone));
            new Session(c => c.SaveFolder = s.SaveFolder).Do("wait 2.5");
            Assert.Equal((locks, chapter3, 1), (Locks(), SaveGame.Instance.Chap3, SaveGame.Instance.IAPDone));
        }

        [Fact]
        public void ATestDriveEndsAfterTheTrialTime()
        {
            var s = new Session();
            // The ad starts a Blue Bolt trial. At 119.5 s under a second is left on the timer. One
            // second later car 0 is back, ShowPopUpForCarId is 1 and Blue Bolt shows locked with a
            // test drive offer.
            s.Do("wait 2.5", "click Cars", "click Blue Bolt/TestDrive", "click WatchAd", "click CarPopup/Close", "wait 119.5");
            Assert.Equal((1, -1), (CarModifier.Instance.CurrentCarId, CarModifier.Instance.ShowPopUpForCarId));
            Assert.InRange(CarModifier.Instance.GetTrialTimer(), 0.01f, 1f);
            s.Do("wait 1");
            Assert.Equal((0, 1), (CarModifier.Instance.CurrentCarId, CarModifier.Instance.ShowPopUpForCarId));
            var screen = s.Do("click Cars", "wait 2", "screen");
            Assert.Contains(string.Join(Environment.NewLine, "CarModel1: Blue Bolt", "CarItem(Clone)/Locked: (locked)", "[TestDrive] Test drive"), screen);
        }

        [Fact]
        public void CancelGoesBackAPanelAndAsksBeforeLeavingHome()
        {
            var s = new Session();
            string At(params string[] input)
            {
                s.Do(input);
                // Reads the text after '=' in the inspect output as the panel stack depth, then
                // appends the current menu.
                return s.Do("wait 0.5", "inspect CustomInputController.CustomInputController.panelStack.Count").Split('=')[1].Trim() + " " + UnityEngine.Object.FindObjectOfType<MainController>().CurrentMenu;
            }
            Assert.Equal("3 TrackSelection", At("wait 2.5", "click Play", "click Chapter1"));
            Assert.Equal("2 GroupSelection", At("press Cancel"));
            // Each Cancel pops one panel. Reaching Main opens no dialog, and a further Cancel on
            // Main opens the Exit dialog.
            Assert.Equal("1 Main", At("press Cancel"));
            Assert.Null(AndroidDialog.Last);
            Assert.Equal("1 Main", At("press Cancel"));
            Assert.Equal("Exit", AndroidDialog.Last.Title);
        }

        [Theory]
        [InlineData("rally://open?x=1&f=abc123&y=2", "abc123")]
        [InlineData("rally://open?f=", null)]
        [InlineData("rally://open?id=abc123", null)]
        public void ADeepLinkAsksForTheGhostNamedByF(string url, string id)
        {
            // Port 0 lets the system pick a free port. The listener is stopped so the HttpListener
            // can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var server = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            var asked = new List<string>();
            using var listener = new HttpListener();
            listener.Prefixes.Add(server);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    // Records the f query value of each request and answers every request with the
                    // body error.
                    var c = await listener.GetContextAsync();
                    lock (asked) asked.Add(c.Request.QueryString["f"]);
                    c.Response.Close(System.Text.Encoding.UTF8.GetBytes("error"), false);
                }
            });
            new Session(c => c.GhostServer = server).Do("wait 2.5", "open " + url, "wait 0.5");
            // Only a link with a nonempty f should make the game request that ghost, exactly once.
            lock (asked) Assert.Equal(id == null ? new string[0] : new[] { id }, asked);
        }

        [Fact]
        public void TheCountdownHoldsTheCarAndTheClock()
        {
            var s = new Session(c => c.StartScene = "Track3");
            var car = UnityEngine.Object.FindObjectOfType<CarController>().transform;
            // Holding steer during the countdown leaves the car at the origin with no rotation
            // while the countdown reads 2.
            var screen = s.Do("hold SteerRight", "wait 1.5", "screen");
            Assert.Contains("CountDown: 2", screen);
            Assert.Equal((Vector3.zero, Quaternion.identity), (car.position, car.rotation));
            s.Do("release SteerRight", "wait 3");
            var track = TrackController.Instance;
            Assert.True(track.LapTime > 0f);
            // A second countdown freezes car and clock: both are unchanged between 2 s and 2.9 s
            // after it starts, and both have moved by 3.4 s.
            UIController.Instance.StartCountDown();
            s.Do("wait 2");
            var (at, time) = (car.position, track.LapTime);
            s.Do("wait 0.9");
            Assert.Equal((at, time), (car.position, track.LapTime));
            s.Do("wait 0.5");
            Assert.True(car.position.z > at.z && track.LapTime > time);
        }

        [Fact]
        public void TheLapClockTruncatesStopsAtTheGoalAndKeepsTheBest()
        {
            var s = new Session(c => c.StartScene = "Track3");
            var track = TrackController.Instance;
            // The first zigzag lap reads 6.56, and four seconds later both LapTime and the stored
            // best are 6.56.
            Assert.Contains("Lap/LapTime: 00:06.56", s.Do(Zigzag("wait 3.5").Append("screen").ToArray()));
            s.Do("wait 4");
            Assert.Equal((6.56f, 6.56f), (track.LapTime, Storage("Track3").BestTime50));
            // Restarting with no input gives 6.5, which becomes the best. A slower zigzag run
            // gives 6.6 and the best stays 6.5. A fresh Session on the same folder runs 6.56 but
            // keeps the saved 6.5.
            s.Do("click GhostSharePopup/Close", "click Restart", "wait 12.98");
            Assert.Equal((6.5f, 6.5f), (track.LapTime, Storage("Track3").BestTime50));
            s.Do(Zigzag("click NoThanks", "click Restart", "wait 4"));
            Assert.Equal((6.6f, 6.5f), (track.LapTime, Storage("Track3").BestTime50));
            new Session(c => { c.SaveFolder = s.SaveFolder; c.StartScene = "Track3"; }).Do(Zigzag("wait 3.5"));
            Assert.Equal((6.56f, 6.5f), (TrackController.Instance.LapTime, Storage("Track3").BestTime50));
        }
    }
}
