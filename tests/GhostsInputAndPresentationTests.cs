/*
 * Drives the game through scripted Session objects and checks the text that their screen, inspect
 * and gizmos commands return, covering ghost sharing, pad input, music, skins, car effects, gizmos
 * and the offline popup. Each Session takes its options through a lambda, and Do runs commands
 * such as wait, click, press and open in order, returning text for the asserts to match. The ghost
 * tests start a GhostShareServer on a loopback port and race a ghost to upload it. The server's
 * log callback writes the stored id into _storedId, which Upload then returns for later share
 * links. Tests that start a server stop it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using GhostServer;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    public class GhostsInputAndPresentationTests
    {
        /// <summary>
        /// Prefix for share links: a test appends a ghost id to it, or "nosuch" for an id the
        /// server does not hold, and Upload expects the same prefix in the printed share line.
        /// </summary>
        const string ShareLink = "https://ghostshare.example/bestrallyshare/?f=";
        /// <summary>
        /// Input script of waits and presses that every race in these tests replays after starting
        /// Dusty Start; the end-of-race popups the tests expect come after it.
        /// </summary>
        static readonly string[] Drive = { "wait 7", "press Right", "wait 2", "press Left", "wait 8" };

        /// <summary>
        /// Written only by the server's log callback and read by Upload right after a send, so it
        /// holds the id of the latest stored ghost.
        /// </summary>
        string _storedId;

        /// <summary>
        /// Binding a listener to port 0 lets the OS pick a free port; the listener is stopped so
        /// the server can bind that same port.
        /// </summary>
        GhostShareServer StartServer()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The id is the third word of the log message, e.g. "stored ghost abc" gives "abc";
            // other messages leave _storedId unchanged.
            var server = new GhostShareServer(m => { if (m.StartsWith("stored ghost ")) _storedId = m.Split(' ')[2]; });
            server.Start(port);
            return server;
        }

        /// <summary>
        /// Starts the Dusty Start race from the track list, replays Drive, then runs the caller's
        /// extra commands such as closing the popup that follows.
        /// </summary>
        static void RaceDustyStart(Session s, params string[] then)
        {
            s.ToTrackList();
            s.Do("click Dusty Start");
            s.Do(Drive);
            s.Do(then);
        }

        /// <summary>
        /// Races Dusty Start against a session pointed at the given server, sends the ghost, and
        /// returns the id the server logged for it.
        /// </summary>
        string Upload(GhostShareServer server)
        {
            var s = new Session(o => o.GhostServer = server.BaseUrl);
            s.ToTrackList();
            s.Do("click Dusty Start", "wait 3", "click Pause", "click Restart");
            s.Do(Drive);
            var shared = new StringWriter();
            var stdout = Console.Out;
            // The send prints its share line to the console, so output is captured here and
            // compared with the link the server's id implies.
            Console.SetOut(shared);
            try
            {
                s.Do("click GhostSharePopup/SendGhost", "wait 0.5");
            }
            finally
            {
                // Restored in finally so a failing command does not leave the console redirected
                // for later tests.
                Console.SetOut(stdout);
            }
            // Regex.Escape keeps the dots and question mark of the link literal; the id must
            // follow the link directly and end the line.
            Assert.Matches("Share: .* " + Regex.Escape(ShareLink) + _storedId + "\\n", shared.ToString());
            return _storedId;
        }

        [Fact]
        public void SharedGhostIsDownloadedByIdAndRaced()
        {
            var server = StartServer();
            try
            {
                var id = Upload(server);
                var s = new Session(o => o.GhostServer = server.BaseUrl);
                // An unknown id must end in the error popup with its message rather than a race.
                var error = s.Do("wait 2.5", "open " + ShareLink + "nosuch", "wait 0.5", "screen");
                Assert.Contains("GhostErrorPopup/ErrorText: This ghost cannot be opened", error);
                // A second bad open, after closing the error popup, must not leave the loading
                // popup on screen.
                Assert.DoesNotContain("(popup GhostLoadingPopup)", s.Do("click GhostErrorPopup/Close", "open " + ShareLink + "nosuch", "wait 0.5", "screen"));
                // The real id must load the ghost's track; Pause then Restart restarts the race
                // before Drive is replayed.
                s.Do("click GhostErrorPopup/Close", "open " + ShareLink + id, "wait 3.5", "click Pause", "click Restart");
                Assert.Equal("Track1", SceneLoader.Instance.Current.SceneName);
                s.Do(Drive);
                var end = s.Do("screen");
                Assert.Contains("challenger Rally Red", end);
                // The victory popup must show a negative time difference under one second, e.g.
                // "TimeDiff: -0.12".
                Assert.Matches(@"\(popup GhostVictoryPopup\)[\s\S]*TimeDiff: -0\.\d\d", end);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// Beats the player's own ghost, then the dev ghost, and checks the saved flag and the
        /// chapter row.
        /// </summary>
        [Fact]
        public void BeatingTheDevGhostSavesItAndEarnsASticker()
        {
            var s = new Session();
            // The first race gives the share popup; closing it and restarting races the just-set
            // ghost.
            RaceDustyStart(s, "click GhostSharePopup/Close", "click Restart");
            s.Do(Drive);
            var offer = s.Do("screen");
            Assert.Contains("[SendGhost] Send ghost", offer);
            // After the second run the screen must offer both sending the ghost and the dev-ghost
            // popup.
            Assert.Contains("(popup DevModePopup)", offer);
            s.Do("click RaceDevGhost");
            s.Do(Drive);
            Assert.Contains("(popup DevModeBeatenPopup)", s.Do("screen"));
            // Beating the dev ghost must be saved in the current scene's Storage, not only shown.
            Assert.True(SceneLoader.Instance.Current.Storage.DevBeaten);
            var chapters = s.Do("click DevModeBeatenPopup/Close", "click Menu", "wait 1", "click Back", "wait 0.5", "screen");
            // The chapter row must now include the dev count, which the menu shows after going
            // Menu then Back.
            Assert.Contains("[Chapter1] Chapter 1 * 3/24 dev 1/8", chapters);
        }

        /// <summary>
        /// Starts a session with a launch link, so the ghost is fetched and its track started with
        /// no clicks.
        /// </summary>
        [Fact]
        public void LaunchUrlDownloadsTheGhostAndStartsItsTrack()
        {
            var server = StartServer();
            try
            {
                var id = Upload(server);
                var s = new Session(o => { o.GhostServer = server.BaseUrl; o.LaunchUrl = ShareLink + id; });
                // The 12-second wait covers startup, the download and loading Track1 before the
                // race is read.
                var race = s.Do("wait 12", "screen");
                Assert.Equal("Track1", SceneLoader.Instance.Current.SceneName);
                Assert.Contains("challenger Rally Red", race);
                // A bad link opened later must leave the loading popup's Close button active.
                Assert.Contains("Close active=True", s.Do("open " + ShareLink + "nosuch", "wait 0.5", "inspect GhostLoadingPopup/Close"));
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// Checks pad navigation, the quit prompt, horizontal-axis selection and the tvOS layout in
        /// three sessions.
        /// </summary>
        [Fact]
        public void PadMovesPressesGoesBackAndAsksToQuit()
        {
            var s = new Session();
            // Down then Submit from the home screen must open the car popup, and Cancel must close
            // it.
            Assert.Contains("(popup CarPopup)", s.Do("wait 2.5", "press Down", "press Submit", "wait 0.5", "screen"));
            Assert.DoesNotContain("(popup CarPopup)", s.Do("press Cancel", "wait 0.5", "screen"));
            // The yes answer is given before the Cancel press, and the quit request must then be
            // set in EngineHost.
            s.Do("answer yes", "press Cancel", "wait 0.5");
            Assert.True(EngineHost.QuitRequested);

            // Inspect path whose output names the row of buttons the input controller treats as
            // current.
            const string Row = "inspect CustomInputController.CustomInputController.currentButtons.InMenu";
            s = new Session();
            // Two Submit presses with waits go from the home screen into level selection.
            s.Do("wait 2.5", "press Submit", "wait 0.5", "press Submit", "wait 0.5");
            Assert.Contains("= LevelSelectLeaderboard", s.Do("press Down", "wait 0.2", Row));
            Assert.Contains("= LevelSelection", s.Do("press Up", "wait 0.2", Row));
            // Moving the axis to -0.5 and then -1 must leave the selection at index 1.
            s.Do("axis Horizontal -0.5", "wait 0.1", "axis Horizontal -1", "wait 0.1");
            Assert.Equal(1, CustomInputController.Instance.GetSelected());
            // The axis returns to 0 between pushes, then a Submit must show the loading cover.
            s.Do("axis Horizontal 0", "wait 0.1", "axis Horizontal 1", "wait 0.1", "axis Horizontal 0");
            Assert.Contains("LoadingCover/Locale.Loading", s.Do("press Submit", "wait 0.5", "screen"));

            // On tvOS the home screen must show the TV hint and no Shop button.
            var tv = new Session(o => o.Platform = RuntimePlatform.tvOS);
            var home = tv.Do("wait 2.5", "screen");
            Assert.Contains("Locale.TvHint", home);
            Assert.DoesNotContain("[Shop]", home);
            tv.Do("click Options", "click Extra", "wait 0.5", "press Down", "wait 0.1", "press Down", "wait 0.1", "press Down", "wait 0.1");
            // Three Down presses on the Extra page must move the selection to index 7.
            Assert.Equal(7, CustomInputController.Instance.GetSelected());
        }

        [Fact]
        public void MusicSnapshotsAndEffectsFollowMenuAndRace()
        {
            var s = new Session();
            // Takes the text after "= " in the inspect output and parses it with the invariant
            // culture, e.g. "... = 0.6" gives 0.6f under any locale.
            float Volume(string music) => float.Parse(s.Do("inspect " + music + ".AudioSource.volume").Split("= ")[1], CultureInfo.InvariantCulture);
            string Snapshot() => s.Do("inspect AudioController.AudioController.audioMixer.currentSnapshot");
            s.ToTrackList();
            // Starting the race must play EngineStart as the effects source's last one-shot.
            Assert.Contains("'EngineStart'", s.Do("click Dusty Start", "inspect Effects.AudioSource.lastOneShot"));
            s.Do("wait 8");
            // Eight seconds into the race the first music must be near silent, the second at 0.6,
            // and the mixer on the Ingame snapshot.
            Assert.True(Volume("Music") < 0.01f);
            Assert.Equal(0.6f, Volume("Music2"));
            Assert.Contains("'Ingame'", Snapshot());
            // Leaving through Pause and Menu must swap them back: first music at 0.5, second near
            // silent, Menu snapshot.
            s.Do("press Right", "click Pause", "click Menu", "wait 8");
            Assert.Equal(0.5f, Volume("Music"));
            Assert.True(Volume("Music2") < 0.01f);
            Assert.Contains("'Menu'", Snapshot());
        }

        [Fact]
        public void SkinIsAppliedToButtonsAndTexts()
        {
            // The Demo scene holds the skinned button and texts inspected below.
            var s = new Session(o => o.StartScene = "Demo");
            var button = s.Do("wait 0.5", "inspect SkinnedButton");
            Assert.Contains("sprite='RallyButton'", button);
            // The button must take the skin's sprite, ColorTint transition and its normal and
            // highlighted colors, and its label turns black.
            Assert.Contains("transition=ColorTint, colors={normalColor=RGBA(1.000, 1.000, 1.000, 1.000), highlightedColor=RGBA(1.000, 0.922, 0.016, 1.000)", button);
            Assert.Contains("ButtonText=[1] RGBA(0.000, 0.000, 0.000, 1.000)", button);
            // Header, normal and popup texts each get their own font size, with the size limit
            // matched to it.
            Assert.Contains("fontSize=48, resizeTextMaxSize=48, color=RGBA(1.000, 0.000, 0.000, 1.000)", s.Do("inspect SkinnedHeader.Text"));
            Assert.Contains("fontSize=24, resizeTextMaxSize=24", s.Do("inspect SkinnedNormal.Text"));
            Assert.Contains("fontSize=48, resizeTextMaxSize=48, color=RGBA(1.000, 0.922, 0.016, 1.000)", s.Do("inspect SkinnedPopUp.Text"));
        }

        [Fact]
        public void CarShowsGearTrailsSnowAndKnocksPropsThatReset()
        {
            // Runs Track7 to check the gear readout, snow spray, steering trail and a crash that
            // Restart undoes.
            var s = new Session(o => o.StartScene = "Track7");
            Assert.Contains("= 12", s.Do("wait 6.25", "inspect Car.CarGears.Gear"));
            Assert.Contains("rateOverTimeMultiplier=10", s.Do("inspect SnowSpray.ParticleSystem"));
            // Holding SteerLeft for 0.1 s must enable the trail renderer on the car's trail clone.
            Assert.Contains("= True", s.Do("hold SteerLeft", "wait 0.1", "inspect Car/Trail(Clone).TrailRenderer.enabled"));
            // Steering right after the left turn leads to the cone; the screen and the
            // hit-particle state are read 2.5 s later.
            var crash = s.Do("release SteerLeft", "wait 0.3", "hold SteerRight", "wait 0.1", "release SteerRight", "wait 2.5", "screen", "inspect HitParticles(Clone).ParticleSystem.isPlaying");
            Assert.Contains("Cone/Sparks: *crash*", crash);
            // After the hit the screen must show the cone's sparks, no cone model, and hit
            // particles playing.
            Assert.DoesNotContain("(cone)", crash);
            Assert.Contains("isPlaying = True", crash);
            // Restart must bring the cone model back and clear the crash marker.
            var reset = s.Do("click Pause", "click Restart", "wait 1.5", "screen");
            Assert.Contains("Cone/ConeModel: (cone)", reset);
            Assert.DoesNotContain("*crash*", reset);
        }

        [Fact]
        public void FpsLabelShowsFrameTime()
        {
            // The label must read 16.7 ms, which is 1000 / 60 rounded to one decimal, next to 60
            // fps.
            Assert.Contains("(label) 16.7 ms (60 fps)", new Session(o => o.StartScene = "Demo").Do("wait 2", "screen"));
        }

        [Fact]
        public void FaceNearestTheMoverTurnsBlue()
        {
            var s = new Session(o => o.StartScene = "Demo");
            var seen = new List<int>();
            foreach (var wait in new[] { "wait 10.5", "wait 20" })
            {
                var output = s.Do(wait, "inspect Mover", "inspect Plane.pb_Object.faces");
                // Group 1 is the x and group 2 the z of the Mover's position; y is skipped.
                var pos = Regex.Match(output, @"pos=\(([\d.]+), [\d.]+, ([\d.]+)\)").Groups;
                int Cell(int i) => (int)(double.Parse(pos[i].Value, CultureInfo.InvariantCulture) / 2);
                // Each cell is 2 units and a row holds 25 cells, e.g. pos (5.3, 0, 9.1) gives
                // cells 2 and 4, so face 4 * 25 + 2 = 102.
                seen.Add(Cell(2) * 25 + Cell(1));
                // The faces summary must list 624 faces of one color and one blue face at the
                // computed index, 625 faces for the 25 by 25 grid.
                Assert.Matches("x624, RGBA\\(0.000, 0.000, 1.000, 1.000\\) x1 at " + seen[seen.Count - 1] + "\\s", output);
            }
            // Different cells at the two times show the blue face follows the Mover.
            Assert.NotEqual(seen[0], seen[1]);
        }

        [Fact]
        public void NoInternetPopUpClosesOnlineOrAfterPurchase()
        {
            // Starts Track3 offline, where a restart must show the no-internet popup.
            var s = new Session(o => { o.StartScene = "Track3"; o.Offline = true; });
            Assert.Contains("(popup NoInternetPopup)", s.Do("wait 4", "click Pause", "click Restart", "wait 0.5", "screen"));
            // Going online must close the popup, and going offline with another restart must show
            // it again.
            Assert.DoesNotContain("(popup NoInternetPopup)", s.Do("net on", "wait 0.5", "screen"));
            Assert.Contains("(popup NoInternetPopup)", s.Do("net off", "click Pause", "click Restart", "wait 0.5", "screen"));
            // Switching the purchasing stub to pay lets the BuyNoAds click succeed, after which
            // the popup must be gone.
            UnityPurchasing.PaysPurchases = true;
            Assert.DoesNotContain("(popup NoInternetPopup)", s.Do("click BuyNoAds", "wait 0.5", "screen"));
        }

        [Fact]
        public void GizmosDrawTheFirstEnabledCollider()
        {
            // The gizmos command lists what each object draws in the Demo scene.
            var drawn = new Session(o => o.StartScene = "Demo").Do("gizmos");
            // The box gizmo must show the collider's size and world center.
            Assert.Contains("Demo/GizmoBox: Cube size=(1.0, 2.0, 1.0) at (2.0, 0.5, 0.0)", drawn);
            // The capsule gizmo is drawn as two spheres of radius 1, the first in green.
            Assert.Contains("Demo/GizmoCapsule: Sphere r=1 at (-2.0, 1.0, 0.0) RGBA(0.000, 1.000, 0.000, 1.000); Sphere r=1 at (-2.0, 0.0, 0.0)", drawn);
            Assert.Contains("Demo/GizmoMesh: Mesh Rock at", drawn);
            // An object whose gizmo shows nothing must be listed as drawing nothing.
            Assert.Contains("Demo/GizmoOff: nothing", drawn);
        }
    }
}
