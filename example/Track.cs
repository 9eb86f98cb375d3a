/*
 * Builds a race track scene in code from an entry of Tracks: a ground slab, a straight line of
 * trigger gates, the player car and AI cars, props, coins and the whole race UI tree. Track makes
 * the two ghost-car prefabs on its first call, keeps them in static fields for later tracks, and
 * places every piece along the z axis from a goal distance that ZAt derives from the track's
 * seconds. Car assembles one car, and RaceUi wires UI panels into a UIController. RaceUi finishes
 * by giving the two steer buttons Press components, which call methods on the player's
 * CarController by name on hold and release.
 */
using System.Collections.Generic;
using System.Linq;
using Ricimi;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Utility;
using static Example.Build;
using InMenu = CustomInputController.InputMenu;

namespace Example
{
    /// <summary>
    /// A button that is held rather than clicked (the race's steer buttons): `hold NAME` and
    /// `release NAME` call Down and Up on Target.
    /// </summary>
    public class Press : MonoBehaviour
    {
        /// <summary>
        /// Object whose methods Down and Up name; Set looks them up on its runtime type.
        /// </summary>
        public Object Target;
        /// <summary>
        /// Each name must match a public method with no parameters. Otherwise GetMethod returns
        /// null and Set throws instead of invoking anything.
        /// </summary>
        public string Down;
        public string Up;

        public void Set(bool down)
        {
            // The method is found by name on each call through reflection and invoked with no
            // arguments, so Target can be any type that declares the named methods.
            Target.GetType().GetMethod(down ? Down : Up, System.Type.EmptyTypes).Invoke(Target, null);
        }
    }

    public static partial class Scenes
    {
        /// <summary>
        /// Shared by every track built in this process: created once by Track and handed to each
        /// UIController by RaceUi.
        /// </summary>
        static GameObject _ghost, _challengeGhost;

        /// <summary>
        /// The distance from the car's start to a piece it should reach after a straight run of that
        /// many seconds, as CarController drives: 8 units/s² up to 12 units/s.
        /// </summary>
        public static float ZAt(float seconds)
        {
            // Linear in seconds: ZAt(10) gives 120 - 1.5 = 118.5, and ZAt(0) gives -1.5.
            return 12f * seconds - 1.5f;
        }

        /// <summary>
        /// The ghost gets one TextMesh child per entry of CarNames, named CarModel0, CarModel1 and
        /// so on under a "Models" holder. Child i is therefore labelled with CarNames[i], and that
        /// holder is what GhostModelModifier receives as RootTransform.
        /// </summary>
        static GameObject GhostPrefab(string name, string prefix)
        {
            var ghost = EngineHost.CreatePrefab(name);
            var modifier = ghost.AddComponent<GhostModelModifier>();
            var root = EngineHost.CreatePrefab(name + "Models", ghost.transform);
            modifier.RootTransform = root.transform;
            for (var i = 0; i < CarNames.Length; i++)
            {
                EngineHost.CreatePrefab("CarModel" + i, root.transform).AddComponent<TextMesh>().text = prefix + CarNames[i];
            }
            return ghost;
        }

        static Material Tinted(string name, Color color)
        {
            var material = new Material(Shader.Find("Particles/Additive")) { name = name };
            // The additive particle shader reads its colour from _TintColor, so the alpha here
            // sets how faint the result looks.
            material.SetColor("_TintColor", color);
            return material;
        }

        static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger)
        {
            var box = Add<BoxCollider>(go);
            box.center = center;
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        static void Track(int index)
        {
            // Unity's overloaded == also treats destroyed objects as null, so the prefabs are
            // rebuilt if they were destroyed.
            if (_ghost == null)
            {
                _ghost = GhostPrefab("GhostCar", "ghost ");
                _challengeGhost = GhostPrefab("ChallengeGhostCar", "challenger ");
            }
            var data = Tracks[index];
            var goal = ZAt(data.Seconds);
            var root = Obj(data.Scene, null);
            Add<SceneRoot>(root);
            Add<ContentLoader>(root);
            At(Obj("TrackCamera", root, typeof(Camera)), 0f, 6f, -8f).tag = "MainCamera";
            // The slab is centred halfway to the goal and is 30 units longer than the goal
            // distance. With goal 118.5 it runs from z -15 to 133.5, and its top is at y 0.
            var ground = At(Obj("Ground", root), 0f, -0.5f, goal / 2f);
            // Index 7 is Snow; otherwise indexes 2, 5, 8 and so on (index % 3 == 2) are Sand, and
            // all others are Asphalt.
            ground.tag = index == 7 ? "Snow" : index % 3 == 2 ? "Sand" : "Asphalt";
            Box(ground, Vector3.zero, new Vector3(20f, 1f, goal + 30f), false);

            var trackObject = Obj("Track", root);
            var track = Add<TrackController>(trackObject);
            track.RaceLaps = 1;
            var circuit = Obj("Waypoints", trackObject);
            Add<WaypointCircuit>(circuit);
            // Four gates: the start at z 2.5, checkpoints at 35% and 70% of the goal, and the goal
            // itself. With goal 118.5 these are 2.5, 41.475, 82.95 and 118.5. TrackWaypointCount
            // comes from this list, so adding a point keeps the two in step.
            var points = new List<float> { 2.5f, goal * 0.35f, goal * 0.7f, goal };
            track.TrackWaypointCount = points.Count;
            for (var i = 0; i < points.Count; i++)
            {
                // Gates are named Start, Checkpoint1, Checkpoint2 and Goal, get Ids 0 to 3 in list
                // order, and only the last one is flagged as the goal.
                var trigger = At(Obj(i == 0 ? "Start" : i == points.Count - 1 ? "Goal" : "Checkpoint" + i, circuit), 0f, 0f, points[i]);
                // Each gate is a trigger 30 wide, 4 high and 1 deep, raised by 1, so it spans y -1
                // to 3 and covers the whole 20-wide ground.
                Box(trigger, new Vector3(0f, 1f, 0f), new Vector3(30f, 4f, 1f), true);
                var trackTrigger = Add<TrackTrigger>(trigger);
                trackTrigger.Id = i;
                trackTrigger.IsGoal = i == points.Count - 1;
            }
            Add<TrackDetails>(Obj("Details", root)).SpeedValue = 12f;

            // The player is number 1 at x 0. AI cars are numbered from 2 and step 2.5 units
            // sideways: with Ai = 2 they are players 2 and 3 at x 2.5 and 5.
            var car = Car(root, 1, 0f);
            for (var i = 0; i < data.Ai; i++) Car(root, i + 2, 2.5f * (i + 1));

            var goalAnimator = Obj("GoalAnimator", root, typeof(Animator));
            Add<GoalAnimator>(goalAnimator);
            Mesh("GoalText", goalAnimator, string.Empty);

            var props = Obj("Props", root);
            var barrel = At(Obj("Barrel", props), 1.6f, 0.01f, goal * 0.3f);
            // Props, like the cars, have gravity off, so they rest where placed at y 0.01.
            Add<Rigidbody>(barrel).useGravity = false;
            Box(barrel, new Vector3(0f, 0.5f, 0f), Vector3.one, false);
            Add<ResetDynamicObstacles>(barrel);
            var cone = At(Obj("Cone", props), -1.6f, 0.01f, goal * 0.5f);
            var coneBody = Add<Rigidbody>(cone);
            coneBody.useGravity = false;
            Box(cone, new Vector3(0f, 0.5f, 0f), Vector3.one, false);
            var coneHit = Add<ActionOnHit>(cone);
            coneHit.objectRigidbody = coneBody;
            // The sparks start hidden and are shown when the cone is hit, while the labelled cone
            // model is hidden.
            coneHit.enableTheseOnHit = new[] { Off(Mesh("Sparks", cone, "*crash*").gameObject) };
            coneHit.enableTheseOnHide = new GameObject[0];
            coneHit.hideThese = new[] { Mesh("ConeModel", cone, "(cone)").gameObject };
            Add<MeshRenderer>(coneHit.hideThese[0]);
            // The water runs beside the track at x -9 and matches the ground's length. Its 4-wide
            // trigger spans x -11 to -7, overlapping the left edge of the ground.
            var water = At(Obj("Water", props), -9f, 0f, goal / 2f);
            Box(water, new Vector3(0f, 1f, 0f), new Vector3(4f, 4f, goal + 30f), true);
            Add<KillTrigger>(water);

            // Only track 1 gets tutorial gates, at z 10 and z 30. TutorialId 0 and 1 match the
            // order of TutorialInfo.TutorialChilds in RaceUi: right first, then left.
            if (index == 1)
            {
                Add<TutorialTrigger>(Box(At(Obj("TutorialRight", props), 0f, 0f, 10f), new Vector3(0f, 1f, 0f), new Vector3(30f, 4f, 1f), true).gameObject).TutorialId = 0;
                Add<TutorialTrigger>(Box(At(Obj("TutorialLeft", props), 0f, 0f, 30f), new Vector3(0f, 1f, 0f), new Vector3(30f, 4f, 1f), true).gameObject).TutorialId = 1;
                // A narrow 2 by 4 trigger placed off to the side at x 8, unlike the full-width
                // gates.
                Add<AchievementTrigger>(Box(At(Obj("SecretJump", props), 8f, 0f, goal * 0.6f), new Vector3(0f, 1f, 0f), new Vector3(2f, 4f, 4f), true).gameObject).Id = "Achievement.DropNot";
            }
            if (index == 3)
            {
                Add<AchievementTrigger>(Box(At(Obj("HeliPad", props), 0f, 0f, goal * 0.5f), new Vector3(0f, 1f, 0f), new Vector3(30f, 4f, 1f), true).gameObject).Id = "Achievement.HeliHopper";
            }
            for (var i = 0; i < data.Coins; i++)
            {
                // Coins are spread evenly from z 6 to the goal by dividing by Coins - 1. With 5
                // coins and goal 118.5 they sit at 6, 34.125, 62.25, 90.375 and 118.5.
                var coin = At(Obj("Coin" + (i + 1), props), 0f, 0.01f, 6f + (goal - 6f) * i / (data.Coins - 1));
                var model = Mesh("CoinModel", coin, "(coin)").gameObject;
                Add<MeshRenderer>(model);
                var sparkle = Off(Mesh("Sparkle", coin, "+1").gameObject);
                // The middle coin (index 2 of 5) becomes a solid ActionOnHit flagged as a coin;
                // every other coin is a trigger driven by Coin.
                if (i == data.Coins / 2)
                {
                    Box(coin, new Vector3(0f, 0.5f, 0f), Vector3.one, false);
                    var action = Add<ActionOnHit>(coin);
                    action.coin = true;
                    action.enableTheseOnHit = new[] { sparkle };
                    action.enableTheseOnHide = new GameObject[0];
                    action.hideThese = new[] { model };
                }
                else
                {
                    Box(coin, new Vector3(0f, 0.5f, 0f), Vector3.one, true);
                    var c = Add<Coin>(coin);
                    c.enableTheseOnHit = new[] { sparkle };
                    c.enableTheseOnHide = new GameObject[0];
                    c.hideThese = new[] { model };
                }
            }
            // The UI is built last because its steer buttons are bound to the player car made
            // above.
            RaceUi(root, car);
        }

        static CarController Car(GameObject root, int player, float x)
        {
            // Only player 1 is named "Car"; AI cars are named "AiCar" plus their number.
            var car = At(Obj(player == 1 ? "Car" : "AiCar" + player, root), x, 0f, 0f);
            car.tag = "Car";
            Add<Rigidbody>(car).useGravity = false;
            // A 1 by 0.6 by 2 box raised by 0.3, so the car's underside sits at y 0 on the
            // ground's top.
            Box(car, new Vector3(0f, 0.3f, 0f), new Vector3(1f, 0.6f, 2f), false);
            var controller = Add<CarController>(car);
            controller.playerNumber = player;
            Add<CarGears>(car);
            Add<CarIngameModifier>(car).RootTransform = Models(car, true);
            var dust = Obj("Dust", car);
            Add<ParticleSystem>(dust);
            // The three particle children share CarParticles and are told apart by their flags:
            // dust has none, the drift smoke has IsDrifingParticle, and the snow spray has IsSnow.
            Add<CarParticles>(dust);
            var drift = Obj("DriftSmoke", car);
            Add<ParticleSystem>(drift);
            Add<CarParticles>(drift).IsDrifingParticle = true;
            var snow = Obj("SnowSpray", car);
            Add<ParticleSystem>(snow);
            Add<CarParticles>(snow).IsSnow = true;
            var shadow = Add<CarShadow>(Obj("Shadow", car));
            shadow.shadowObject = Obj("ShadowQuad", shadow.gameObject, typeof(MeshRenderer));
            // The material tint and shadowColor are both fully transparent black.
            shadow.shadowObject.GetComponent<MeshRenderer>().material = Tinted("Shadow", new Color(0f, 0f, 0f, 0f));
            shadow.shadowColor = new Color(0f, 0f, 0f, 0f);
            var trails = Add<CarTrails>(Obj("Trails", car));
            trails.TrailPrefab = Obj("Trail", trails.gameObject, typeof(TrailRenderer));
            // One colouring entry is built for each value of CarTrails.TrailType, each with a
            // default Gradient.
            trails.Coloring = System.Enum.GetValues(typeof(CarTrails.TrailType)).Cast<CarTrails.TrailType>().Select(t => new CarTrails.TrailTypeColors { Type = t, TrailColor = new Gradient() }).ToList();
            var hits = Obj("HitParticles", car);
            Add<ParticleSystem>(hits);
            Add<HitParticles>(hits);
            return controller;
        }

        static void RaceUi(GameObject root, CarController car)
        {
            var ui = Ui("UI", root);
            var localization = Add<MenuLocalization>(ui);
            localization.StartsWithString = "Locale.";
            localization.IsPopUp = true;
            var uc = Add<UIController>(ui);
            uc.GhostReference = _ghost;
            uc.GhostChallengeReference = _challengeGhost;
            uc.GhostMaterial = Tinted("Ghost", new Color(1f, 1f, 1f, 0.05f));
            uc.GhostChallengeMaterial = Tinted("ChallengeGhost", new Color(1f, 0.3f, 0.3f, 0.05f));
            var hud = Ui("Hud", ui);
            Btn("Pause", hud, uc.ButtonPause, "Locale.Pause");
            // The null UnityAction gives the steer buttons no click handler; their hold and
            // release behaviour is attached through Press at the end of this method.
            var steerLeft = Btn("SteerLeft", hud, (UnityEngine.Events.UnityAction)null, "<");
            var steerRight = Btn("SteerRight", hud, (UnityEngine.Events.UnityAction)null, ">");
            // The countdown text starts hidden and is reached through its Text component.
            uc.CountDownText = Off(Txt("CountDown", ui).gameObject).GetComponent<Text>();

            // The challenge UI stays active, while the practice, race, pause, start-info and
            // tutorial panels below are all switched off when built.
            var challenge = Ui("ChallengeUi", ui);
            var cu = uc.ChallengeUi = Add<ChallengeUi>(challenge);
            Txt("Locale.Best", challenge);
            cu.BestTime = Txt("BestTime", challenge);
            var clock = Ui("Time", challenge);
            // The clock fields start at "00". The ghost clock fields below get no starting text.
            cu.TextCurrentTimeMin = Txt("Min", clock, "00");
            cu.TextCurrentTimeSec = Txt("Sec", clock, "00");
            cu.TextCurrentTimeMillis = Txt("Hundredths", clock, "00");
            cu.CollectModeCounterText = Txt("Count", Ui("Collected", challenge));
            cu.GhostModeObject = Ui("GhostTime", challenge);
            Txt("Locale.Ghost", cu.GhostModeObject);
            cu.TextGhostCurrentTimeMin = Txt("Min", cu.GhostModeObject);
            cu.TextGhostCurrentTimeSec = Txt("Sec", cu.GhostModeObject);
            cu.TextGhostCurrentTimeMillis = Txt("Hundredths", cu.GhostModeObject);
            cu.RaceOverUi = ChallengeOver(challenge, uc);

            var practice = Off(Ui("PracticeUi", ui));
            uc.PracticeUi = Add<PracticeUi>(practice);
            Txt("Locale.Practice", practice);
            uc.PracticeUi.RaceName = Txt("RaceName", practice);

            var race = Off(Ui("RaceUi", ui));
            var ru = uc.RaceUi = Add<RaceUi>(race);
            Txt("Locale.Lap", race);
            ru.LapCounter = Txt("LapCounter", race, "1/1");
            Txt("Locale.Position", race);
            ru.Position = Txt("Position", race, "1");
            ru.TotalTime = Txt("TotalTime", race);
            var over = Off(Ui("RaceOverUi", race));
            var ro = ru.RaceOverUi = Add<RaceOverUi>(over);
            ro.Buttons = Off(Ui("Buttons", over));
            Btn("Restart", ro.Buttons, uc.ButtonRestart, "Locale.Restart");
            ro.ButtonsCupOver = Off(Ui("ButtonsCupOver", over));
            Btn("Menu", ro.ButtonsCupOver, uc.ButtonToMenu, "Locale.Menu");
            // Each row gets its own plural wrapper under the race-over panel, such as "RaceRows"
            // holding "RaceRow", with Position, Player and Points texts.
            PlayerRaceDetails Row(string name)
            {
                var row = Ui(name, Ui(name + "s", over));
                var d = Add<PlayerRaceDetails>(row);
                d.Position = Txt("Position", row);
                d.PlayerName = Txt("Player", row);
                d.Points = Txt("Points", row);
                return d;
            }
            ro.RaceDetail = Row("RaceRow");
            ro.TotalDetail = Row("TotalRow");
            ro.TotalDetailAll = Row("TotalAllRow");

            // Animator and Popup are added with the panel, so uc.PausePopUp can be read straight
            // back through GetComponent.
            var pause = Ui("PausePopUp", ui, typeof(Animator), typeof(Popup));
            uc.PausePopUp = pause.GetComponent<Popup>();
            var pu = Add<PauseUi>(pause);
            Txt("Locale.Paused", pause);
            pu.RaceName = Txt("RaceName", pause);
            Txt("Locale.Best", pause);
            pu.BestTime = Txt("BestTime", pause);
            Txt("Locale.Targets", pause);
            pu.Target3 = Txt("Target3", pause);
            pu.Target2 = Txt("Target2", pause);
            pu.Target1 = Txt("Target1", pause);
            var resume = Btn("Resume", pause, uc.Resume, "Locale.Resume");
            var restart = Btn("Restart", pause, uc.ButtonRestart, "Locale.Restart");
            var menu = Btn("Menu", pause, uc.ButtonToMenu, "Locale.Menu");
            // The navigation panel is set up while the pause popup is still active; the popup is
            // switched off only afterwards.
            Panel(pause, InMenu.Pause, resume, resume, restart, menu);
            Off(pause);

            var start = Off(Ui("StartInfo", ui));
            uc.StartInfo = Add<StartInfo>(start);
            uc.StartInfo.InfoText = Txt("Info", start);
            Txt("Locale.Target", start);
            uc.StartInfo.InfoTarget = Txt("Target", start);

            var tutorial = Off(Ui("TutorialInfo", ui, typeof(Animator), typeof(Popup)));
            uc.TutorialInfo = Add<TutorialInfo>(tutorial);
            // The list order must match the TutorialId values on track 1's gates: index 0 is
            // right, index 1 is left.
            uc.TutorialInfo.TutorialChilds = new List<GameObject> { Off(Txt("Locale.TutorialRight", tutorial).gameObject), Off(Txt("Locale.TutorialLeft", tutorial).gameObject) };

            // For the left button, hold calls Btn_LeftActivate and release calls
            // Btn_LeftDeactivate on the player car; the right button gets the matching Right
            // names.
            foreach (var (button, side) in new[] { (steerLeft, "Left"), (steerRight, "Right") })
            {
                var press = Add<Press>(button.gameObject);
                press.Target = car;
                press.Down = "Btn_" + side + "Activate";
                press.Up = "Btn_" + side + "Deactivate";
            }
        }

        static ChallengeOverUi ChallengeOver(GameObject parent, UIController uc)
        {
            // Built hidden inside the challenge UI and returned, so RaceUi can store it as
            // ChallengeUi.RaceOverUi.
            var go = Off(Ui("ChallengeOverUi", parent));
            var co = Add<ChallengeOverUi>(go);
            co.RacenameText = Txt("RaceName", go);
            co.Lap1TimeText = Txt("LapTime", Ui("Lap", go));
            co.HighScore = Txt("Locale.NewRecord", go).gameObject;
            co.FailedObject = Txt("Locale.Failed", go).gameObject;
            // The three stars are plain "*" texts whose GameObjects ChallengeOverUi keeps.
            co.Star1 = Txt("Star1", go, "*").gameObject;
            co.Star2 = Txt("Star2", go, "*").gameObject;
            co.Star3 = Txt("Star3", go, "*").gameObject;
            Txt("Locale.Best", go);
            co.BestTime = Txt("BestTime", go);
            Txt("Locale.Targets", go);
            co.Target1 = Txt("Target1", go);
            co.Target2 = Txt("Target2", go);
            co.Target3 = Txt("Target3", go);
            // This button runs a method of ChallengeOverUi itself, while the other buttons here
            // run UIController methods.
            var board = Btn("Leaderboard", go, co.ButtonOpenGameCenter);
            co.LeaderboarGameObject = board.gameObject;
            Txt("Rank", board.gameObject);
            co.SendGhostButton = Btn("SendGhost", go, uc.ButtonSendGhost, "Locale.SendGhost").gameObject;
            co.Buttons = Ui("Buttons", go);
            var restart = Btn("Restart", co.Buttons, uc.ButtonRestart, "Locale.Restart");
            var menu = Btn("Menu", co.Buttons, uc.ButtonToMenu, "Locale.Menu");
            // Both button sets use the EndScreen menu, and each is passed its Menu button ahead of
            // the list.
            Panel(co.Buttons, InMenu.EndScreen, menu, restart, menu);
            co.ButtonsFailed = Ui("ButtonsFailed", go);
            var retry = Btn("Retry", co.ButtonsFailed, uc.ButtonRestart, "Locale.Restart");
            var quit = Btn("Menu", co.ButtonsFailed, uc.ButtonToMenu, "Locale.Menu");
            Panel(co.ButtonsFailed, InMenu.EndScreen, quit, retry, quit);
            return co;
        }
    }
}
