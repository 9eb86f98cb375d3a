/*
 * Covers the car list, trial drives, purchases, ad stars, options, achievements, saved-games sync
 * and track targets by scripting menus and reading CarModifier, SaveGame and SettingsController.
 * Best seeds one scene's best time. Again opens a new Session on an existing save folder, which is
 * how several tests check that a change survives a restart.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    public class UnlocksAndSettingsTests
    {
        static void Best(string scene, float time)
        {
            SceneLoader.Instance.SaveSceneStorage(scene, new SceneStorage { BestTime50 = time });
        }

        static Session Again(Session s)
        {
            return new Session(o => o.SaveFolder = s.SaveFolder);
        }

        [Fact]
        public void CarListShowsLocksAndBadgesAndSavesTheChosenCar()
        {
            var s = new Session();
            s.Do("wait 2.5");
            foreach (var track in new[] { "Track1", "Track2", "Track3", "Track4" }) Best(track, 6f);
            // After four best times, Blue Bolt shows locked with a test drive and a 0.99 purchase,
            // and Star Cruiser can be selected.
            var cars = s.Do("click Cars", "wait 0.5", "screen");
            Assert.Matches(@"Blue Bolt\n.*\(locked\)\n\[TestDrive\] Test drive\n\[Buy\] 0.99", cars);
            Assert.Contains("StickerLock/Count: 0/2", cars);
            Assert.Matches(@"Star Cruiser\n\[Select\] Select", cars);
            Assert.Contains("clicked", s.Do("click Star Cruiser/Select", "click Close"));
            // The chosen car is saved, so a restarted Session shows Star Cruiser on the menu.
            Assert.Contains("MenuCarModels/CarModel3: Star Cruiser", Again(s).Do("wait 2.5", "screen"));
        }

        [Fact]
        public void TestDriveRunsForAWhileThenTheCarIsOfferedAfterARace()
        {
            var s = new Session();
            Assert.Contains("TrialLength: 2:00", s.Do("wait 2.5", "click Cars", "click Blue Bolt/TestDrive", "screen"));
            // The trial timer starts at 2:00 and counts down during the wait, so either 2:00 or
            // 1:5x is accepted.
            Assert.Matches(@"TrialTimer: (2:00|1:5\d)", s.Do("click WatchAd", "wait 1.5", "screen"));
            Assert.Equal(1, CarModifier.Instance.CurrentCarId);
            s.Do("click Close", "wait 120");
            Assert.Equal(0, CarModifier.Instance.CurrentCarId);
            // After the trial ends, finishing a race opens CarIapPopup showing Blue Bolt.
            var end = s.Do("click Play", "click Chapter1", "wait 0.5", "click Dusty Start", "wait 7", "press Right", "wait 2", "press Left", "wait 8", "screen");
            Assert.Matches(@"\(popup CarIapPopup\)\n.*\nCarModels/CarModel1: Blue Bolt", end);
        }

        [Fact]
        public void PurchaseUnlocksWhatItNamesOnlyWhenPaidAndIsSaved()
        {
            var s = new Session();
            // Purchases that are not paid leave chapter 3 and Blue Bolt locked, with IAPDone at 0.
            var unpaid = s.Do("wait 2.5", "click Cars", "click Blue Bolt/Buy", "wait 0.5", "click Close", "click Play", "click Chapter3", "click BuyChapter", "wait 0.5", "screen");
            Assert.Contains("[Chapter3] Chapter 3 (locked)", unpaid);
            Assert.True(CarModifier.Instance.Cars[1].IsLocked);
            Assert.Equal(0, SaveGame.Instance.IAPDone);
            UnityPurchasing.PaysPurchases = true;
            // Once paid, both unlock while car 2 stays locked. A restart then reads IAPDone 2 and
            // Chap3 1.
            var paid = s.Do("click Chapter3", "click BuyChapter", "wait 0.5", "screen", "click Back", "wait 1", "click Cars", "click Blue Bolt/Buy", "wait 0.5", "screen");
            Assert.Contains("[Chapter3] Chapter 3 * 0/6 dev 0/2", paid);
            Assert.Matches(@"Blue Bolt\n\[Select\] Select", paid);
            Assert.True(CarModifier.Instance.Cars[2].IsLocked);
            var again = Again(s).Do("wait 2.5", "click Play", "wait 0.5", "screen");
            Assert.Contains("[Chapter3] Chapter 3 * 0/6 dev 0/2", again);
            Assert.Equal(2, SaveGame.Instance.IAPDone);
            Assert.Equal(1, SaveGame.Instance.Chap3);
        }

        [Fact]
        public void AdsCountTriesAndTheStarVideoAddsAStar()
        {
            var s = new Session();
            var launch = s.Do("wait 2.5", "screen");
            Best("Track1", 6f);
            Best("Track2", 9.9f);
            // Times of 6 and 9.9 give four stars. GetStar adds a fifth, moving the gate to 5 of 7.
            Assert.Contains("StarCount: 04", s.Do("click Play", "click Chapter1", "wait 0.5", "screen"));
            var star = s.Do("click GetStar", "wait 0.5", "screen");
            Assert.Contains("StarCount: 05", star);
            Assert.Contains("MissingStars: 05/07", star);
            // Entering Coin Canyon and leaving through Pause shows the ad counter at 4 tries. The
            // launch output contains no NoAdsPopup.
            var tries = s.Do("click Coin Canyon", "wait 7", "click Pause", "click Menu", "wait 2", "click Back", "wait 1", "click Chapter1", "wait 1", "screen");
            Assert.Contains("AdInTries: Ad in 4 tries", tries);
            Assert.DoesNotContain("NoAdsPopup", launch);
        }

        [Fact]
        public void OptionsSetVolumeGhostAndLanguageAndAreSaved()
        {
            var s = new Session();
            // Clicking Music twice leaves it at level I, and the mixer's MusicVolume reads -20.
            var audio = s.Do("wait 2.5", "click Options", "click Back", "click Options", "wait 0.5", "click Audio", "click Music", "click Music", "screen");
            Assert.Matches(@"\[Music\] Music I\n", audio);
            Assert.Equal(-20f, Music());
            var urls = new StringWriter();
            // OpenURL output goes to Console.Out, so it is captured here. The finally block
            // restores the writer even if a command throws.
            var stdout = Console.Out;
            Console.SetOut(urls);
            string extra;
            try
            {
                extra = s.Do("click AudioClose", "click Extra", "click Ghost", "click Twitter", "click Language", "click Deutsch", "screen");
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains("OpenURL: https://twitter.com/ExampleStudio", urls.ToString());
            Assert.Contains("OptionsPanel/Locale.Options: Optionen", extra);
            Assert.Matches(@"\[Ghost\] Geist\n", extra);
            Assert.Contains("Deutsch (current)", extra);
            Assert.Contains("'FlagDe'", s.Do("inspect LanguageButton(Clone)/Flag.Image.sprite"));
            // A restarted Session shows German labels, MusicVolume -20 and Ghost off, so all three
            // settings were saved.
            Assert.Contains("[Play] Spielen", Again(s).Do("wait 2.5", "screen"));
            Assert.Equal(-20f, Music());
            Assert.False(SettingsController.Instance.Ghost);
        }

        static float Music()
        {
            float v;
            UnityEngine.Object.FindObjectOfType<MainController>().Mixer.GetFloat("MusicVolume", out v);
            return v;
        }

        [Fact]
        public void AchievementsShowProgressAndUnlockFromTestDrives()
        {
            var s = new Session();
            // A single test drive already shows 2 of 2 test drives, so the 2X achievement is
            // marked and saved as Ach_1ACHIEVEMENT_ID_06.
            var rows = s.Do("wait 2.5", "click Cars", "click Blue Bolt/TestDrive", "click WatchAd", "wait 1", "click Close", "click Achievements", "wait 1", "screen");
            Assert.Equal(10, Regex.Matches(rows, @"\[AchievementItem\(Clone\)\]").Count);
            Assert.Contains("1 Collect stars 5X 0/5 (locked)", rows);
            Assert.Contains("6 Test drives 2X 2/2 (achieved)", rows);
            Assert.Contains("7 Test drives 4X 2/4 (locked)", rows);
            Assert.Contains("8 Heli hopper ? (locked)", rows);
            Assert.True(GameDataController.Load<bool>("Ach_1ACHIEVEMENT_ID_06"));
        }

        [Fact]
        public void CloudSnapshotIsBuiltReadBackAndMerged()
        {
            var first = new Session();
            first.Do("wait 2.5");
            var s = Again(first);
            // With Google Play sign-in accepted, SavedGames is clicked before ResetStorages and
            // again after it, and the track list then shows the 6 s time again.
            GooglePlayManager.SignInAccepted = true;
            s.Do("wait 2.5");
            Best("Track1", 6f);
            s.Do("click Options", "click Extra", "click SavedGames", "wait 0.5");
            SceneLoader.Instance.ResetStorages();
            s.Do("click SavedGames", "wait 0.5", "click ExtraClose", "click Back", "wait 1");
            Assert.Contains("Dusty Start 00:06.00 * * *", s.ToTrackList());
        }

        [Fact]
        public void RemoteSettingsReplaceTrackTargets()
        {
            // Under de-DE the first target still shows 00:09.50, and Track9's Target1 reads 11.
            var pause = Session.InCulture("de-DE", () => new Session().Do("wait 2.5", "click Play", "click Chapter1", "wait 0.5", "click Dusty Start", "wait 4", "click Pause", "screen"));
            Assert.Contains("PausePopUp/Target1: 00:09.50", pause);
            Assert.Equal(11f, SceneLoader.Instance.GetScene("Track9").Target1);
        }
    }
}
