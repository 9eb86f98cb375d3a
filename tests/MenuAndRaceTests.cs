/*
 * Drives the game through Session scripts of text commands such as wait, click, press, hold,
 * screen and inspect, then checks the printed screen text and the state of singletons such as
 * SceneLoader, SaveGame and TrackController. Each test starts its own Session, which starts the
 * host on a fresh save folder unless a configure action hands it an earlier folder. Best writes
 * best times straight into scene storage between commands, so a test can set up star counts
 * without racing. The menus show those times only once they are opened again. Z reads a named
 * object's position along the track for the car and ghost checks.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The menus and the race: launch, chapters, track list, a race and what runs in it.
    /// </summary>
    public class MenuAndRaceTests
    {
        /// <summary>
        /// Hands SaveSceneStorage a new SceneStorage that carries only BestTime50 for each named
        /// scene. The menu shows the change only after it is rebuilt, which is why callers leave
        /// and reopen Play.
        /// </summary>
        static void Best(float time, params string[] scenes)
        {
            foreach (var scene in scenes) SceneLoader.Instance.SaveSceneStorage(scene, new SceneStorage { BestTime50 = time });
        }

        /// <summary>
        /// GameObject.Find returns null when no active object has the name, so a missing car or
        /// ghost makes this throw rather than return a value.
        /// </summary>
        static float Z(string name)
        {
            return GameObject.Find(name).transform.position.z;
        }

        [Fact]
        public void Launch()
        {
            var s = new Session();
            // Init is not yet loaded after the constructor, so loading happens inside the scripted
            // waits.
            Assert.False(SceneManager.GetSceneByName("Init").isLoaded);
            // After 0.3 s the logo splash is showing, and Init has been loaded alongside it.
            Assert.Contains("Canvas/Logo: Rally", s.Do("wait 0.3", "screen"));
            Assert.True(SceneManager.GetSceneByName("Init").isLoaded);
            // Two more seconds pass the splash. The inspect lines add the music source's state and
            // the track scroll list's item array to the same output.
            var home = s.Do("wait 2", "screen", "inspect Music.AudioSource", "inspect TrackPanel1/Active.MenuTrackScrollList._items");
            Assert.DoesNotContain("Logo", home);
            Assert.Contains("[Play] Play", home);
            Assert.Contains("[Options] Options", home);
            Assert.Contains("clip='Menu', volume=0.5", home);
            Assert.Contains("isPlaying=True", home);
            Assert.Contains("_items = [8]", home);
        }

        [Fact]
        public void ChapterSelection()
        {
            var s = new Session();
            // With no saved times, chapter 1 is open at 0 of 24 stars and 0 of 8 dev, chapter 2 is
            // held back by stars, and chapter 3 is locked with no star count.
            var groups = s.Do("wait 2.5", "click Play", "screen");
            Assert.Contains("[Chapter1] Chapter 1 * 0/24 dev 0/8", groups);
            Assert.Contains("[Chapter2] Chapter 2 (locked) * 0/10", groups);
            Assert.Contains("[Chapter3] Chapter 3 (locked)", groups);
            // Clicking a locked chapter explains the lock: chapter 2 shows a star message, and
            // chapter 3 opens the purchase popup.
            Assert.Contains("Info/InfoText: You need more stars", s.Do("click Chapter2", "screen"));
            Assert.Contains("(popup PurchaseChapterPopup)", s.Do("click Chapter3", "screen"));
            // A 1 s time beats every target on tracks 1 to 4, giving three stars each, which is 12
            // of 24. That unlocks chapter 2 once the chapter list is rebuilt by going back and
            // opening Play again.
            Best(1f, "Track1", "Track2", "Track3", "Track4");
            groups = s.Do("click Close", "click Back", "wait 0.5", "click Play", "screen");
            Assert.Contains("[Chapter1] Chapter 1 * 12/24 dev 0/8", groups);
            Assert.Contains("[Chapter2] Chapter 2 * 0/6 dev 0/2", groups);
            Assert.Contains("TrackPanel2/Chapter: Forest Cup", s.Do("click Chapter2", "wait 0.5", "screen"));
            // With PaysPurchases set, BuyChapter completes, and chapter 3 shows unlocked on the
            // chapter screen.
            UnityPurchasing.PaysPurchases = true;
            Assert.Contains("[Chapter3] Chapter 3 * 0/6 dev 0/2", s.Do("click Back", "click Chapter3", "click BuyChapter", "wait 0.5", "screen"));
            Assert.Contains("TrackPanel3/Chapter: Mountain Cup", s.Do("click Chapter3", "wait 0.5", "screen"));
            // Back on chapter 1, the first track shows the 1 s time and all three stars.
            Assert.Contains("[TrackButton] Dusty Start 00:01.00 * * *", s.Do("click Back", "click Chapter1", "wait 0.5", "screen"));
        }

        [Fact]
        public void TrackList()
        {
            var s = new Session();
            s.Do("wait 2.5");
            // Dusty Start gets 6 s and all three stars, while Coin Canyon's 12 s earns none. The
            // star count is 03 because counting stops at Pine Loop, which has no time, so Red
            // Rock's two stars are left out.
            Best(6f, "Track1");
            Best(12f, "Track2");
            Best(8f, "Track4");
            var list = s.Do("click Play", "click Chapter1", "wait 0.5", "screen");
            Assert.Contains("Top/StarCount: 03", list);
            Assert.Contains("[TrackButton] Dusty Start 00:06.00 * * *", list);
            Assert.Contains("[TrackButton] 1. Coin Canyon 00:12.00 (coins)", list);
            Assert.Contains("[TrackButton] 2. Pine Loop --- (locked)", list);
            // Each star gate shows stars held over stars needed: 3 of 7 before Red Rock, then 3 of
            // 14 after it.
            Assert.Contains("StarGate/MissingStars: 03/07", list);
            Assert.Contains("[TrackButton] 3. Red Rock 00:08.00 * * (locked)", list);
            Assert.Contains("StarGate/MissingStars: 03/14", list);
            // Pine Loop stays locked because the track before it, Coin Canyon, has no star.
            Assert.Contains("Info/InfoText: Get one star on the previous track", s.Do("click Pine Loop", "screen"));
            // Opening Cars turns on the popup camera. The waits let the popup finish before Close
            // and the next click.
            s.Do("click Cars", "wait 3");
            Assert.True(MenuPopUpContainer.Instance.PopUpCamera.enabled);
            s.Do("click Close");
            Assert.Contains("Info/InfoText: You need more stars", s.Do("wait 3", "click Red Rock", "screen"));
            // Dusty Start already has a best time, so clicking it opens DevModePopup instead of
            // starting a race. RaceDevGhost then starts a race whose ghost timer reads 05 in the
            // hundredths field.
            Assert.Contains("(popup DevModePopup)", s.Do("click Dusty Start", "screen"));
            Assert.Contains("GhostTime/Hundredths: 05", s.Do("click RaceDevGhost", "wait 4", "screen"));
        }

        [Fact]
        public void ChallengeRace()
        {
            var s = new Session();
            s.ToTrackList();
            // The loading cover still shows 1.5 s after the click. One second later it is gone,
            // the countdown reads 3 and the first target, 00:09.50, is shown.
            Assert.Contains("LoadingCover/Locale.Loading: Loading...", s.Do("click Dusty Start", "wait 1.5", "screen"));
            var countdown = s.Do("wait 1", "screen");
            Assert.DoesNotContain("Loading...", countdown);
            Assert.Contains("UI/CountDown: 3", countdown);
            Assert.Contains("StartInfo/Target: 00:09.50", countdown);
            // This fixed input sequence finishes the lap in 6.01 s, under the 6.50 third target,
            // so the run earns three stars and a new record.
            var end = s.Do("wait 4.5", "press Right", "wait 2", "press Left", "wait 8", "screen");
            Assert.Contains("Time/Sec: 06", end);
            Assert.Contains("Time/Hundredths: 01", end);
            Assert.Contains("Lap/LapTime: 00:06.01", end);
            Assert.Contains("ChallengeOverUi/Star3: *", end);
            Assert.Contains("ChallengeOverUi/Target3: 00:06.50", end);
            Assert.Contains("ChallengeOverUi/BestTime: 00:06.01", end);
            Assert.Contains("Locale.NewRecord: New record!", end);
            // A finish without hits raises NoHits to 1. The Track1 save, stored as JSON under
            // SCOREZ_Track1, begins with the best time and the NoHit flag.
            Assert.Equal(1, SaveGame.Instance.NoHits);
            Assert.StartsWith("{\"BestTime50\":6.01,\"NoHit\":true", GameDataController.Load<string>("SCOREZ_Track1"));
            // Closing the ghost share popup and returning to the menu shows the new time. Coin
            // Canyon still has none.
            var list = s.Do("click GhostSharePopup/Close", "click Menu", "wait 1", "screen");
            Assert.Contains("[TrackButton] Dusty Start 00:06.01 * * *", list);
            Assert.Contains("[TrackButton] 1. Coin Canyon --- (coins)", list);
        }

        [Fact]
        public void CollectablesTrack()
        {
            var s = new Session();
            s.Do("wait 2.5");
            // A 9 s time on Track1 beats its 9.50 first target, which earns the star that opens
            // Coin Canyon.
            Best(9f, "Track1");
            Assert.Contains("Collected/Count: 0/5", s.Do("click Play", "click Chapter1", "wait 0.5", "click Coin Canyon", "wait 3", "screen"));
            // Without steering, the coin count reaches 4 of 5 after about 12 s and the race is not
            // over. Three seconds later the fifth coin is taken and the end screen shows.
            Assert.Contains("Collected/Count: 4/5", s.Do("wait 9", "screen"));
            Assert.False(TrackController.Instance.RaceOver);
            var end = s.Do("wait 3", "screen");
            Assert.Contains("Collected/Count: 5/5", end);
            Assert.Contains("ChallengeOverUi/RaceName: Coin Canyon", end);
        }

        [Fact]
        public void GhostOfOwnBestRun()
        {
            var s = new Session();
            s.ToTrackList();
            // The run stores a ghost inside the Track1 save, holding car id 0, the track, a time
            // of 6 and samples keyed by time strings such as 0.000.
            s.Do("click Dusty Start", "wait 7", "press Right", "wait 2", "press Left", "wait 8");
            Assert.Contains("\"GhostDat\":{\"CarId\":0,\"Track\":\"Track1\",\"Time\":6,\"0.000\":", GameDataController.Load<string>("SCOREZ_Track1"));
            // A second Session on the same save folder loads that ghost. After NoThanks and 6.5 s
            // the ghost model is on screen and stays within one unit of the car along z once the
            // car is past z 5.
            var replay = new Session(c => c.SaveFolder = s.SaveFolder);
            replay.ToTrackList();
            Assert.Contains("GhostCarModels/CarModel0: ghost Rally Red", replay.Do("click Dusty Start", "click NoThanks", "wait 6.5", "screen"));
            Assert.True(Z("Car") > 5f);
            Assert.InRange(Z("GhostCar(Clone)") - Z("Car"), -1f, 1f);
            // A third Session toggles the Ghost option in Options, Extra before racing, and then
            // no ghost model appears.
            var off = new Session(c => c.SaveFolder = s.SaveFolder);
            off.Do("wait 2.5", "click Options", "wait 0.5", "click Extra", "click Ghost", "click ExtraClose", "click Back", "wait 0.5");
            Assert.DoesNotContain("ghost Rally Red", off.Do("click Play", "click Chapter1", "wait 0.5", "click Dusty Start", "click NoThanks", "wait 6.5", "screen"));
        }

        [Fact]
        public void InRaceControls()
        {
            var s = new Session();
            s.ToTrackList();
            // Pause shows the race name, no best time and the first target. LapTime does not
            // change during a one second wait while paused.
            var paused = s.Do("click Dusty Start", "wait 6.5", "click Pause", "screen");
            Assert.Contains("PausePopUp/RaceName: Dusty Start", paused);
            Assert.Contains("PausePopUp/BestTime: -", paused);
            Assert.Contains("PausePopUp/Target1: 00:09.50", paused);
            var lap = TrackController.Instance.LapTime;
            s.Do("wait 1");
            Assert.Equal(lap, TrackController.Instance.LapTime);
            // Restart resets the clock to 00 hundredths and puts the car back at z 0.
            Assert.Contains("Time/Hundredths: 00", s.Do("click Restart", "screen"));
            Assert.Equal(0f, Z("Car"));
            // Driving left past x -6 brings the countdown back to 3 within a second, with the car
            // reset to the origin.
            s.Do("wait 3.2", "hold SteerLeft", "wait 2");
            Assert.True(GameObject.Find("Car").transform.position.x < -6f);
            Assert.Contains("UI/CountDown: 3", s.Do("wait 1", "screen"));
            Assert.Equal(Vector3.zero, GameObject.Find("Car").transform.position);
            // Pressing Left shows a hint to steer right, and the seconds field no longer reads 00.
            // Setting the Horizontal axis to -1 clears the hint.
            var hint = s.Do("wait 4.5", "press Left", "screen");
            Assert.Contains("TutorialInfo/Locale.TutorialRight: Steer right", hint);
            Assert.DoesNotContain("Time/Sec: 00", hint);
            Assert.DoesNotContain("Steer right", s.Do("axis Horizontal -1", "wait 0.5", "screen"));
            Assert.True(GameObject.Find("Car").transform.position.x > 0f);
        }

        [Fact]
        public void TrackOpenedAlone()
        {
            // Starting directly in Track5 still loads Init alongside it and sets SceneLoader's
            // current scene to Track5. With no input, the race ends within 12 s and stores a best
            // time of 7.5.
            var s = new Session(c => c.StartScene = "Track5");
            s.Do("wait 0.5");
            Assert.True(SceneManager.GetSceneByName("Init").isLoaded);
            Assert.Equal("Track5", SceneLoader.Instance.Current.SceneName);
            Assert.Contains("ChallengeOverUi/RaceName: Salt Flats", s.Do("wait 12", "screen"));
            Assert.StartsWith("{\"BestTime50\":7.5,", GameDataController.Load<string>("SCOREZ_Track5"));
        }

        [Fact]
        public void CupRaceStandings()
        {
            var s = new Session();
            s.Do("wait 2.5");
            // These times make chapter 2 and Cup Final reachable. The cup race shows a lap counter
            // and a position instead of the lap clock.
            Best(1f, "Track1", "Track2", "Track3", "Track4", "Track9");
            var start = s.Do("click Play", "click Chapter2", "wait 0.5", "click Cup Final", "wait 3", "screen");
            Assert.Contains("RaceUi/LapCounter: 1/1", start);
            Assert.Contains("RaceUi/Position: 1", start);
            Assert.DoesNotContain("Time/Sec", start);
            // After 12 s the race is still on lap 1, not over, and the player still leads with no
            // Restart button.
            var after = s.Do("wait 12", "screen");
            Assert.Equal(1, TrackController.Instance.CurrentLap);
            Assert.False(TrackController.Instance.RaceOver);
            Assert.Contains("RaceUi/Position: 1", after);
            Assert.DoesNotContain("[Restart]", after);
        }
    }
}
