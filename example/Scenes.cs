/*
 * Builds the game's scenes from code. Register binds each scene name to a build index and a
 * builder. Init, the main-menu scene, creates the long-lived controllers, the audio mixer setup,
 * the menu panels and the pop-ups, filling each component's fields with freshly made children from
 * the Build helpers. The object names chosen here are what the host's click, screen and inspect
 * commands match, and the parent-child layout here decides the hierarchy order those commands
 * walk. The tables at the top feed the scene loader and the car list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.Build;
using InMenu = CustomInputController.InputMenu;

namespace Example
{
    /// <summary>
    /// The scenes of the build, made in code: Splash (0), Init (1), the tracks (2..) and Demo.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// Chapter names by index; TrackList uses the index to pick its heading. Init turns each
        /// Gates entry, in order, into a SceneGates with that StarCount.
        /// </summary>
        public static readonly string[] Groups = { "Desert Cup", "Forest Cup", "Mountain Cup" };
        public static readonly int[] Gates = { 7, 14, 21 };

        /// <summary>
        /// The car list and every model holder both use this array, so a name keeps the same index
        /// in both.
        /// </summary>
        public static readonly string[] CarNames = { "Rally Red", "Blue Bolt", "Dune Buggy", "Star Cruiser", "Ghost Rider" };

        /// <summary>
        /// Scene, shown name, chapter, mode, seconds of a straight run, collectables, AI cars. The
        /// first scene is in no chapter: a list item whose scene number is 0 has no leaderboard,
        /// and the list finds its leaderboard button only while it is shown.
        /// </summary>
        public static readonly (string Scene, string Name, int Group, GameMode Mode, float Seconds, int Coins, int Ai)[] Tracks =
        {
            ("Track0", "Free Drive", 3, GameMode.Practice, 8f, 0, 0),
            ("Track1", "Dusty Start", 0, GameMode.Challenge, 6f, 0, 0),
            ("Track2", "Coin Canyon", 0, GameMode.Challenge, 7f, 5, 0),
            ("Track3", "Pine Loop", 0, GameMode.Challenge, 6.5f, 0, 0),
            ("Track4", "Red Rock", 0, GameMode.Challenge, 7f, 0, 0),
            ("Track5", "Salt Flats", 0, GameMode.Challenge, 7.5f, 0, 0),
            ("Track6", "River Bend", 0, GameMode.Challenge, 8f, 0, 0),
            ("Track7", "Snow Pass", 0, GameMode.Challenge, 8f, 0, 0),
            ("Track8", "Bonus Dash", 0, GameMode.Challenge, 5f, 0, 0),
            ("Track9", "Harbor Run", 1, GameMode.Challenge, 7f, 0, 0),
            ("Track10", "Cup Final", 1, GameMode.Race, 9f, 0, 3),
            ("Track11", "Night Sprint", 2, GameMode.Challenge, 7f, 0, 0),
            ("Track12", "Summit", 2, GameMode.Challenge, 8f, 0, 0),
        };

        /// <summary>
        /// Build indices run Splash 0, the main menu 1, Tracks[i] at i + 2 (Track12 at 14), and
        /// Demo after the last track at 15.
        /// </summary>
        public static void Register()
        {
            EngineHost.RegisterScene("Splash", 0, Splash);
            EngineHost.RegisterScene(Main.MainMenuName, 1, Init);
            for (var i = 0; i < Tracks.Length; i++)
            {
                // Copying i gives each lambda its own index. Capturing the for-loop variable
                // itself would leave every track builder reading its final value, 13.
                var id = i;
                EngineHost.RegisterScene(Tracks[i].Scene, i + 2, () => Track(id));
            }
            EngineHost.RegisterScene("Demo", Tracks.Length + 2, Demo);
            // The lists read the pad's Up/Down before the input controller marks the frame's move used.
            EngineHost.ExecutionOrder[typeof(CustomInputController)] = 100;
        }

        /// <summary>
        /// The splash scene is one root holding the Splash component, a canvas with the logo text,
        /// and a camera of its own.
        /// </summary>
        static void Splash()
        {
            var splash = Obj("Splash", null);
            Add<Splash>(splash);
            Txt("Logo", Ui("Canvas", splash), "Rally");
            Obj("SplashCamera", splash, typeof(Camera));
        }

        /// <summary>
        /// The three targets are offsets from the straight-run time: Dusty Start at 6 s gives 9,
        /// 7.5 and 6.5. Every track gets one lap and a fresh SceneStorage.
        /// </summary>
        static SceneDetails Details((string Scene, string Name, int Group, GameMode Mode, float Seconds, int Coins, int Ai) t)
        {
            return new SceneDetails
            {
                SceneName = t.Scene, VisibleName = t.Name, Group = t.Group, Mode = t.Mode, Storage = new SceneStorage(), Laps = 1,
                CollectableCount = t.Coins, AIPlayers = t.Ai, Target1 = t.Seconds + 3f, Target2 = t.Seconds + 1.5f, Target3 = t.Seconds + 0.5f
            };
        }

        /// <summary>
        /// Makes a holder named after the parent plus Models, with children CarModel0, CarModel1
        /// and so on, one per CarNames entry in the same order. Each child shows its name as a
        /// TextMesh when meshes is set and as a UI Text otherwise, with prefix in front.
        /// </summary>
        static Transform Models(GameObject parent, bool meshes, string prefix = "")
        {
            var root = Ui(parent.name + "Models", parent);
            for (var i = 0; i < CarNames.Length; i++)
            {
                var model = Ui("CarModel" + i, root);
                if (meshes) model.AddComponent<TextMesh>().text = prefix + CarNames[i];
                else model.AddComponent<Text>().text = prefix + CarNames[i];
            }
            return root.transform;
        }

        /// <summary>
        /// Each controller gets its own root object. The loader, car and audio tables are filled
        /// here, before the menus and pop-ups that follow are built.
        /// </summary>
        static void Init()
        {
            var main = Add<Main>(Obj("Main", null));
            Add<LocalizationLoader>(Obj("LocalizationLoader", null));
            Add<SaveGame>(Obj("SaveGame", null));
            var loader = Add<SceneLoader>(Obj("SceneLoader", null));
            // Groups and gates are copied, and each Tracks row becomes a SceneDetails through
            // Details, in table order.
            loader.Groups = Groups.ToList();
            loader.Gates = Gates.Select(g => new SceneGates { StarCount = g }).ToList();
            loader.Scenes = Tracks.Select(Details).ToList();
            Add<GameModeController>(Obj("GameModeController", null)).CurrentMode = GameMode.Challenge;
            // Only the first car starts unlocked. The fourth also carries StarLockValue 12, and
            // the fifth StickerLockValue 2.
            Add<CarModifier>(Obj("CarModifier", null)).Cars = new List<Car>
            {
                new Car { CarName = CarNames[0] },
                new Car { CarName = CarNames[1], IsLocked = true },
                new Car { CarName = CarNames[2], IsLocked = true },
                new Car { CarName = CarNames[3], IsLocked = true, StarLockValue = 12 },
                new Car { CarName = CarNames[4], IsLocked = true, StickerLockValue = 2 },
            };

            var mixer = Asset<AudioMixer>("Mixer");
            // Groups and snapshots are separate assets pointed back at the one mixer, which the
            // AudioController and MainController therefore share.
            AudioMixerGroup Group(string name)
            {
                var g = Asset<AudioMixerGroup>(name);
                g.audioMixer = mixer;
                return g;
            }
            AudioMixerSnapshot Snapshot(string name)
            {
                var s = Asset<AudioMixerSnapshot>(name);
                s.audioMixer = mixer;
                return s;
            }
            var audioObject = Obj("AudioController", null);
            Add<AudioSource>(Obj("Music", audioObject)).outputAudioMixerGroup = Group("Music");
            var sfx = Group("SFX");
            Add<AudioSource>(Obj("Effects", audioObject)).outputAudioMixerGroup = sfx;
            var audio = Add<AudioController>(audioObject);
            // One music item and one effect item are made per name in the AudioTag enums, each
            // with a single clip of that name. The effect enum's None is skipped, and effects get
            // volume and pitch 1.
            audio.MusicItems = Enum.GetNames(typeof(AudioTag.AudioTagMusic)).Select(n => new AudioController.AudioItem { name = n, clips = new[] { Clip(n) } }).ToList();
            audio.AudioItems = Enum.GetNames(typeof(AudioTag.AudioTagEffect)).Where(n => n != "None").Select(n => new AudioController.AudioItem { name = n, clips = new[] { Clip(n) }, volume = 1f, pitch = 1f }).ToList();
            audio.SFXMixerGroup = sfx;
            audio.AdsSnapshot = Snapshot("Ads");
            audio.NormalSnapshot = Snapshot("Normal");

            Add<SettingsController>(Obj("SettingsController", null));
            Add<RemoteSettingLoader>(Obj("RemoteSettingLoader", null));
            Add<GameCenter>(Obj("GameCenter", null));
            Add<UnityIAPManager>(Obj("UnityIAPManager", null));
            Add<UnityAdsIntegration>(Obj("UnityAdsIntegration", null));
            Add<GhostNetwork>(Obj("GhostNetwork", null));
            Add<GPSSaveGame>(Obj("GPSSaveGame", null)).SaveTexture = new Texture2D(4, 4);
            Add<AchievementController>(Obj("AchievementController", null));
            Add<CustomAnalytics>(Obj("CustomAnalytics", null));
            Add<DeeplinkController>(Obj("DeeplinkController", null));
            var events = Add<EventSystem>(Obj("EventSystem", null));
            var input = Add<CustomInputController>(Obj("CustomInputController", null));
            // The input controller gets the EventSystem made just above, plus an AudioSource on
            // its own object holding the Selection clip as buttonAudio.
            input.eventSystem = events;
            input.buttonAudio = Add<AudioSource>(input.gameObject);
            input.buttonAudio.clip = Clip("Selection");

            var camera = Obj("MenuCamera", null, typeof(Camera));
            // The MainCamera tag makes this camera the scene's Camera.main.
            camera.tag = "MainCamera";
            // Menus gets two more snapshots of the same mixer. PopUps returns the loading cover,
            // which Main keeps.
            Menus(camera.transform, mixer, Snapshot("Menu"), Snapshot("Ingame"));
            main.LoadingCover = PopUps();
        }

        /// <summary>
        /// A menu panel: world-space content the camera flies to, and the Active child that its
        /// MenuPanel turns on while the panel is in view (the scripts that refresh on OnEnable sit
        /// there). The host's screen lists only panels in view.
        /// </summary>
        static GameObject PanelObject(string name, GameObject parent, out GameObject active)
        {
            // The Animator sits on the panel itself, so callers fetch it with
            // GetComponent<Animator>, and the host reads its HomeOff and OptionsOff states.
            var go = Ui(name, parent, typeof(Animator));
            // Active starts switched off, so nothing inside it runs until its MenuPanel turns it
            // on.
            active = Off(Ui("Active", go));
            Add<MenuPanel>(go).ActiveContent = active;
            return go;
        }

        static MainController Menus(Transform camera, AudioMixer mixer, AudioMixerSnapshot menu, AudioMixerSnapshot ingame)
        {
            var root = Ui("MainMenu", null);
            var localization = Add<MenuLocalization>(root);
            // Both localizers use the Locale. prefix that Btn and Txt names follow; this one is
            // marked as not the pop-up one.
            localization.StartsWithString = "Locale.";
            localization.IsPopUp = false;
            var mc = Add<MainController>(root);
            mc.Type = MenuType.Main;
            mc.Mixer = mixer;
            mc.MenuSnapshot = menu;
            mc.IngameSnapshot = ingame;
            mc.SceneCamera = camera;
            // Every target except AchievementsTarget has y = 2 and z = -10 and differs only in x.
            // AchievementsTarget sits 6 units above HomeTarget.
            mc.FlyCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            mc.HomeTarget = new Vector3(0f, 2f, -10f);
            mc.TrackTarget = new Vector3(10f, 2f, -10f);
            mc.OptionsTarget = new Vector3(-10f, 2f, -10f);
            mc.AchievementsTarget = new Vector3(0f, 8f, -10f);
            mc.GroupTarget = new Vector3(5f, 2f, -10f);

            // The home panel's Active child is discarded; its buttons sit on the panel itself.
            var home = PanelObject("HomePanel", root, out _);
            mc.mainPanel = home.GetComponent<Animator>();
            Txt("Title", home, "Rally");
            var play = Btn("Play", home, mc.ButtonGroupSelection, "Locale.Play");
            var cars = Btn("Cars", home, mc.ButtonCarSelection, "Locale.Cars");
            var options = Btn("Options", home, mc.ButtonOptions, "Locale.Options");
            var achievements = Btn("Achievements", home, mc.ButtonAchievements, "Locale.Achievements");
            // Shop reaches the container through Instance at click time, since the pop-ups are
            // built only after the menus.
            var shop = Btn("Shop", home, () => MenuPopUpContainer.Instance.OpenPurchasePopUp(), "Locale.Shop");
            Add<DisableOnAppleTv>(shop.gameObject);
            // The TV hint is an empty Locale text carrying the same component as the shop button,
            // but with Enabler set.
            Add<DisableOnAppleTv>(Txt("Locale.TvHint", home).gameObject).Enabler = true;
            // The home menu has no close button, hence the null.
            Panel(home, InMenu.Main, null, play, cars, options, achievements, shop);

            var menuCar = Ui("MenuCar", root);
            var carInMenus = Add<CarInMenus>(menuCar);
            carInMenus.AutoUpdate = true;
            carInMenus.RootTransform = Models(menuCar, true);

            var group = PanelObject("GroupPanel", root, out var groupActive);
            mc.groupPanel = group.GetComponent<Animator>();
            // GroupSelectionUi goes on the Active child, which stays off until the panel is shown.
            var gsu = Add<GroupSelectionUi>(groupActive);
            // Adds an icon Text and an empty counter Text beside it, and returns the counter for
            // GroupSelectionUi.
            Text Count(string name, GameObject parent, string icon)
            {
                Txt(name + "Icon", parent, icon);
                return Txt(name, parent);
            }
            // Chapter buttons pass their 0-based index to ButtonCupSelection.
            var c1 = Btn("Chapter1", group, () => mc.ButtonCupSelection(0), "Locale.Chapter1");
            gsu.StarsCollected1 = Count("Stars1", c1.gameObject, "*");
            gsu.DevStarsCollected1 = Count("DevStars1", c1.gameObject, "dev");
            var c2 = Btn("Chapter2", group, () => mc.ButtonCupSelection(1), "Locale.Chapter2");
            // Chapter 2 gets separate lock and unlock holders, the lock with its own counter.
            // Chapter 3's lock is a single text without a counter.
            gsu.Group2Lock = Ui("Lock2", c2.gameObject);
            gsu.Group2LockCounterText = Count("LockCounter2", gsu.Group2Lock, "(locked) *");
            gsu.Group2Unlock = Ui("Unlock2", c2.gameObject);
            gsu.StarsCollected2 = Count("Stars2", gsu.Group2Unlock, "*");
            gsu.DevStarsCollected2 = Count("DevStars2", gsu.Group2Unlock, "dev");
            var c3 = Btn("Chapter3", group, () => mc.ButtonCupSelection(2), "Locale.Chapter3");
            gsu.Group3Lock = Txt("Lock3", c3.gameObject, "(locked)").gameObject;
            gsu.Group3Unlock = Ui("Unlock3", c3.gameObject);
            gsu.StarsCollected3 = Count("Stars3", gsu.Group3Unlock, "*");
            gsu.DevStarsCollected3 = Count("DevStars3", gsu.Group3Unlock, "dev");
            gsu.ComingSoon = Off(Txt("Locale.ComingSoon", group).gameObject);
            var groupBack = Btn("Back", group, mc.ButtonMenu, "Locale.Back");
            // The back button closes this menu and is also its last input.
            Panel(group, InMenu.GroupSelection, groupBack, c1, c2, c3, groupBack);

            // One list is made per chapter, each handing back its panel animator through the out
            // field.
            mc.TrackMenu = TrackList(0, root, mc, out mc.trackSelectionPanel);
            mc.TrackMenu2 = TrackList(1, root, mc, out mc.trackSelectionPanel2);
            mc.TrackMenu3 = TrackList(2, root, mc, out mc.trackSelectionPanel3);
            mc.optionsPanel = Options(root, mc);
            mc.achievementsPanel = Achievements(root, mc);
            return mc;
        }

        static MenuTrackScrollList TrackList(int group, GameObject root, MainController mc, out Animator animator)
        {
            // The list component lives on the Active child. The heading, top bar and scroller sit
            // on the panel itself, outside the part that is switched on and off.
            var content = PanelObject("TrackPanel" + (group + 1), root, out var active);
            animator = content.GetComponent<Animator>();
            var list = Add<MenuTrackScrollList>(active);
            Txt("Chapter", content, Groups[group]);
            var top = Ui("Top", content);
            var back = Btn("Back", top, mc.ButtonMenu, "Locale.Back");
            var cars = Btn("Cars", top, mc.ButtonCarSelection, "Locale.Cars");
            // The leaderboard button gets an enabler component. It is not among the top bar's
            // inputs set below.
            Add<GoogleVsiOSEnabler>(Btn("Leaderboards", top, list.ButtonOpenLeaderboards, "Locale.Leaderboards").gameObject).ForGoogle = true;
            Txt("StarIcon", top, "*");
            list.StarCountText = Txt("StarCount", top);
            // The next-car counter starts hidden and holds its own Text car models.
            var next = Off(Ui("NextCar", top));
            Txt("Locale.NextCar", next);
            list.NextCarInCounterText = Txt("NextCarCounter", next);
            Add<CarInMenus>(next).RootTransform = Models(next, false);
            // Three MenuPanels serve this list: the top bar, the leaderboard row and the whole
            // panel. The same back button closes all three, and only the top bar lists further
            // inputs.
            list._topPanel = Panel(top, InMenu.LevelSelection, back, cars);
            var scroller = Ui("Scroller", content, typeof(ScrollRect));
            list.Scroller = scroller.GetComponent<ScrollRect>();
            // Items holds the single TrackItem built below, which becomes the list's MenuItem.
            list.MenuItem = TrackItem(Ui("Items", scroller));
            list._leaderBoardPanel = Panel(Ui("LeaderboardRow", content), InMenu.LevelSelectLeaderboard, back);
            list._panel = Panel(content, InMenu.LevelSelection, back);
            var effect = Ui("StarEffect", content);
            list.StarEffect = Add<NewStarEffect>(effect);
            // The new-star text starts hidden, carries its own Animator, and is paired with a
            // one-second NewStar clip.
            list.StarEffect.LevelUnlockEffect = Add<Animator>(Off(Txt("NewStar", effect, "+ *").gameObject));
            list.StarEffect.LevelUnlockAnimation = Anim("NewStar", 1f);
            list.GameCenterObject = Ui("GameCenter", content);
            return list;
        }

        /// <summary>
        /// An AnimationClip asset with its length set directly and no curves added.
        /// </summary>
        static AnimationClip Anim(string name, float length)
        {
            var clip = Asset<AnimationClip>(name);
            clip.length = length;
            return clip;
        }

        static MenuTrackItem TrackItem(GameObject parent)
        {
            var go = Ui("TrackItem", parent);
            var item = Add<MenuTrackItem>(go);
            // TrackButton is made here without a listener.
            item.TrackButton = Btn("TrackButton", go, (UnityEngine.Events.UnityAction)null);
            var button = item.TrackButton.gameObject;
            // The number, name, best time, stars and marks are all children of the button. A click
            // can therefore match the button by any shown text, and screen prints them as its
            // label.
            item.TrackNumber = Txt("Number", Ui("NumberHolder", button));
            item.TrackName = Txt("Name", button);
            item.TrackBestTime = Txt("BestTime", button);
            item.TrackImage = Add<RawImage>(Ui("Image", button));
            item.Star1 = Txt("Star1", button, "*").gameObject;
            item.Star2 = Txt("Star2", button, "*").gameObject;
            item.Star3 = Txt("Star3", button, "*").gameObject;
            item.LockObject = Txt("Lock", button, "(locked)").gameObject;
            item.CollectableTrackObject = Txt("Collectables", button, "(coins)").gameObject;
            item.DevGhostObject = Txt("DevGhost", button, "(dev ghost beaten)").gameObject;
            item.LeaderboardObject = Ui("Leaderboard", go);
            // The leaderboard and star-gate buttons go through Call, so each copy of this item
            // calls its own MenuTrackItem and StarGateItem. RankintText is the Text inside the
            // leaderboard button.
            item.RankintText = Txt("Rank", Btn("LeaderboardButton", item.LeaderboardObject, item, "ButtonOpenGameCenter", "Locale.Scores").gameObject);
            var gate = Ui("StarGate", go);
            item.StarGateItem = Add<StarGateItem>(gate);
            Txt("Locale.StarGate", gate);
            item.StarGateItem.MissingStars = Txt("MissingStars", gate);
            item.StarGateItem.GetStarButton = Btn("GetStar", gate, item.StarGateItem, "ButtonGetExtraStar", "Locale.GetStar").gameObject;
            // The unlock text starts hidden with an Animator and is paired with a one-second
            // LevelUnlock clip.
            item.LevelUnlockEffect = Add<Animator>(Off(Txt("UnlockEffect", go, "(unlocked)").gameObject));
            item.LevelUnlockAnimation = Anim("LevelUnlock", 1f);
            return item;
        }

        static Animator Options(GameObject root, MainController mc)
        {
            // SettingsUI and OptionsMenu sit on the Active child, and the buttons on the panel
            // call into them.
            var content = PanelObject("OptionsPanel", root, out var active);
            var ui = Add<SettingsUI>(active);
            var menu = Add<OptionsMenu>(active);
            Txt("Locale.Options", content);
            var audioButton = Btn("Audio", content, () => menu.EnableItem(2), "Locale.Audio");
            var extraButton = Btn("Extra", content, () => menu.EnableItem(3), "Locale.Extra");
            var credits = Btn("Credits", content, ui.ButtonCredits, "Locale.Credits");
            var back = Btn("Back", content, mc.ButtonMenu, "Locale.Back");

            // The audio and extra settings are hidden sub-objects of the options panel. Each is a
            // MenuPanel of its own, closed by a button that calls CloseAll.
            menu.AudioObject = Off(Ui("AudioSettings", content));
            var music = Btn("Music", menu.AudioObject, ui.SetMusicValue, "Locale.Music");
            ui.MusicValue = Txt("MusicValue", music.gameObject);
            var effects = Btn("Effects", menu.AudioObject, ui.SetEffectsValue, "Locale.Effects");
            ui.EffectsValue = Txt("EffectsValue", effects.gameObject);
            var audioClose = Btn("AudioClose", menu.AudioObject, menu.CloseAll, "Locale.Close");
            Panel(menu.AudioObject, InMenu.SettingsAudio, audioClose, music, effects, audioClose);

            menu.ExtraObject = Off(Ui("ExtraSettings", content));
            var extra = menu.ExtraObject;
            // Haptics sits in its own row object, so its path is
            // MainMenu/OptionsPanel/ExtraSettings/HapticsRow/Haptics.
            var haptics = Btn("Haptics", Ui("HapticsRow", extra), ui.SetHaptics, "Locale.Haptics");
            ui.HapticsTick = Txt("HapticsTick", haptics.gameObject, "(on)").gameObject;
            var ghost = Btn("Ghost", extra, ui.SetGhost, "Locale.Ghost");
            ui.GhostTick = Txt("GhostTick", ghost.gameObject, "(on)").gameObject;
            var language = Btn("Language", extra, ui.LanguageButton, "Locale.Language");
            var cloudRow = Ui("CloudRow", extra);
            ui.CloudHeaderText = Txt("CloudHeader", cloudRow);
            var cloud = Btn("SavedGames", cloudRow, ui.SetICloud, "Locale.Open");
            ui.GoogleSavedGamesButton = cloud.gameObject;
            ui.CloudTick = Txt("CloudTick", cloud.gameObject, "(on)").gameObject;
            var restore = Btn("Restore", extra, ui.RestorePurhcases, "Locale.Restore");
            ui.RestorePurchases = restore.gameObject;
            ui.Socials = Ui("Socials", extra);
            // The social buttons use plain labels rather than Locale. names, so their Label text
            // is set here.
            var twitter = Btn("Twitter", ui.Socials, ui.TwitterButton, "Twitter");
            var facebook = Btn("Facebook", ui.Socials, ui.FacebookButton, "Facebook");
            // The third social button is not one of the extra panel's inputs.
            Btn("SoundCloud", ui.Socials, ui.SoundCloud, "SoundCloud");
            var extraClose = Btn("ExtraClose", extra, menu.CloseAll, "Locale.Close");
            Panel(extra, InMenu.SettingsExtra, extraClose, haptics, ghost, language, cloud, restore, twitter, facebook, extraClose);

            // Back closes the options panel itself and is also its last input.
            Panel(content, InMenu.Settings, back, audioButton, extraButton, credits, back);
            return content.GetComponent<Animator>();
        }

        static Animator Achievements(GameObject root, MainController mc)
        {
            // The Active child holds the scroll list, while the back and show-all buttons sit on
            // the panel.
            var panel = PanelObject("AchievementsPanel", root, out var listObject);
            Txt("Locale.Achievements", panel);
            var back = Btn("Back", panel, mc.ButtonMenu, "Locale.Back");
            var list = Add<MenuAchievementScrollList>(listObject);
            list.GcButton = Btn("GameCenter", panel, list.ButtonOpenAchievements, "Locale.ShowAll").gameObject;
            // Panel takes components, so the show-all button goes in as its Transform. back is
            // passed as the close action and again as the first input.
            list._topPanel = Panel(panel, InMenu.Achievements, back, back, list.GcButton.transform);
            Panel(listObject, InMenu.Achievements, back);
            var scroller = Ui("Scroller", panel, typeof(ScrollRect));
            list.Scroller = scroller.GetComponent<ScrollRect>();
            // The template item is itself a Button, through the type list given to Ui, with its
            // texts as direct children.
            var go = Ui("AchievementItem", Ui("Items", scroller), typeof(Button));
            var item = Add<MenuAchievementItem>(go);
            item.TrackNumber = Txt("Number", go);
            item.HeaderText = Txt("Header", go);
            item.MultiplierText = Txt("Goal", go);
            item.FillText = Txt("Progress", go);
            item.LockObject = Txt("Lock", go, "(locked)").gameObject;
            item.UnlockedObject = Txt("Unlocked", go, "(achieved)").gameObject;
            list.MenuItem = item;
            return panel.GetComponent<Animator>();
        }

        static GameObject Pop(string name, GameObject parent, bool active = false)
        {
            // Each pop-up pairs an Animator with the Popup component and starts inactive unless
            // asked otherwise.
            var go = Ui(name, parent, typeof(Animator), typeof(Ricimi.Popup));
            return active ? go : Off(go);
        }

        static Ricimi.Popup PopupOf(GameObject go)
        {
            return go.GetComponent<Ricimi.Popup>();
        }

        static GameObject PopUps()
        {
            // The pop-ups share one root made after the menus, so in hierarchy order they come
            // after every panel, and among themselves in creation order. The host's click
            // therefore treats the last one open as topmost.
            var root = Ui("PopUps", null, typeof(CanvasScaler));
            var localization = Add<MenuLocalization>(root);
            localization.StartsWithString = "Locale.";
            localization.IsPopUp = true;
            var container = Add<MenuPopUpContainer>(root);
            container.PopUpCamera = Obj("PopUpCamera", root, typeof(Camera)).GetComponent<Camera>();

            // NoAdsPopup and CarPopup are created active; the others start off.
            var noAds = Pop("NoAdsPopup", root, true);
            container.NoAdsPopup = PopupOf(noAds);
            var noAdsButton = Btn("NoAds", noAds, () => MenuPopUpContainer.Instance.ButtonNoAds(), "Locale.RemoveAds");
            container.NoAdsPrize = Txt("NoAdsPrize", Ui("PriceRow", noAdsButton.gameObject));
            container.NoAdsText = Txt("AdInTries", noAds);
            container.NoAdsTrialText = Txt("TrialTime", Off(Ui("Trial", noAds)));
            container.AnyPurchaseWillRemoveAds = Txt("Locale.AnyPurchase", noAds);
            // This close button only closes the pop-up. No MenuPanel is set up here, and there is
            // no PopPanel call as with the buttons made by Close.
            Btn("Close", noAds, () => container.NoAdsPopup.Close(), "Locale.Close");

            var language = Pop("LanguagePopUp", root);
            container.LanguagePopUp = PopupOf(language);
            Txt("Locale.Language", language);
            var lp = Add<LanguagePopUp>(language);
            // The single language button gets a LanguageButton holding the locale name text, the
            // current marker and the flag image.
            var localeButton = Btn("LanguageButton", Ui("List", language), (UnityEngine.Events.UnityAction)null);
            lp.LocaleButton = Add<LanguageButton>(localeButton.gameObject);
            lp.LocaleButton.LocaleText = Txt("Name", localeButton.gameObject);
            lp.LocaleButton.SelectedObject = Txt("Selected", localeButton.gameObject, "(current)").gameObject;
            lp.LocaleButton.LangImage = Add<Image>(Ui("Flag", localeButton.gameObject));
            lp.FlagDetails = new List<LanguagePopUp.LanguageDetails>
            {
                new LanguagePopUp.LanguageDetails { Locale = "en", Flag = Asset<Sprite>("FlagEn") },
                new LanguagePopUp.LanguageDetails { Locale = "de", Flag = Asset<Sprite>("FlagDe") },
            };
            // Close supplies a button that both shuts the pop-up and calls PopPanel; here it is
            // the close action and the only input.
            var languageClose = Close(language);
            Panel(language, InMenu.Language, languageClose, languageClose);

            var credits = Pop("Credits", root);
            container.Credits = PopupOf(credits);
            var creditsUi = Add<CreditsPopUp>(credits);
            Txt("Locale.CreditsText", credits);
            var soundCloud = Btn("SoundCloud", credits, creditsUi.SoundCloud, "SoundCloud");
            var creditsClose = Close(credits);
            Panel(credits, InMenu.GenericPopUp, creditsClose, soundCloud, creditsClose);

            var carPopup = Pop("CarPopup", root, true);
            container.CarPopup = PopupOf(carPopup);
            Txt("Locale.Cars", carPopup);
            var cmu = Add<CarModifierUi>(carPopup);
            // The car list gets one CarItem under List, built by CarItem below.
            cmu.CarRootItem = CarItem(Ui("List", carPopup));
            var unlockAll = Btn("UnlockAll", carPopup, cmu.ButtonPurhcaseAllCars, "Locale.UnlockAll");
            cmu.UnlockAllPrize = Txt("UnlockAllPrize", unlockAll.gameObject);
            // The car pop-up closes through the container rather than through Close.
            var carClose = Btn("Close", carPopup, () => MenuPopUpContainer.Instance.CloseCarPopUp(), "Locale.Close");
            cmu._panel = Panel(carPopup, InMenu.CarSelect, carClose, carClose);

            var testDrive = Pop("TestDrivePopup", root);
            container.TestDrivePopup = PopupOf(testDrive);
            var trial = Add<CarTrialUi>(testDrive);
            Txt("Locale.TestDriveInfo", testDrive);
            // The test-drive and car purchase pop-ups each show their own car through Text models.
            trial.MenuCar = MenuCar(testDrive);
            trial.NoAdTimerText = Txt("TrialLength", testDrive);
            var watch = Btn("WatchAd", testDrive, trial.ButtonStartAd, "Locale.WatchAd");
            var testClose = Close(testDrive);
            Panel(testDrive, InMenu.GenericPopUp, testClose, watch, testClose);

            var carIap = Pop("CarIapPopup", root);
            container.CarIapPopup = PopupOf(carIap);
            var iap = Add<CarIapUi>(carIap);
            Txt("Locale.BuyCarInfo", carIap);
            iap.MenuCar = MenuCar(carIap);
            var buyCar = Btn("Buy", carIap, iap.ButtonBuy, "Locale.Buy");
            iap.PrizeText = Txt("Price", buyCar.gameObject);
            var iapClose = Btn("Close", carIap, iap.CloseButton, "Locale.Close");
            Panel(carIap, InMenu.GenericPopUp, iapClose, buyCar, iapClose);

            var noInternet = Pop("NoInternetPopup", root);
            container.NoInternetPopup = PopupOf(noInternet);
            var ni = Add<NoInternetUi>(noInternet);
            Txt("Locale.NoInternet", noInternet);
            var buyNoAds = Btn("BuyNoAds", noInternet, ni.ButtonBuyNoAds, "Locale.RemoveAds");
            ni.NoAdsPrizeText = Txt("Price", buyNoAds.gameObject);
            var niClose = Btn("Close", noInternet, ni.ButtonClose, "Locale.Close");
            ni.CloseButton = niClose.gameObject;
            Panel(noInternet, InMenu.GenericPopUp, niClose, buyNoAds, niClose);

            var loading = Pop("GhostLoadingPopup", root);
            container.GhostLoadingPopup = PopupOf(loading);
            var gl = Add<GhostLoadingPopUp>(loading);
            gl.LoadingText = Txt("LoadingText", loading);
            var loadingClose = Btn("Close", loading, gl.CloseButton, "Locale.Close");
            gl.CloseButtonGameObject = loadingClose.gameObject;
            Panel(loading, InMenu.GenericPopUp, loadingClose, loadingClose);

            var error = Pop("GhostErrorPopup", root);
            container.GhostErrorPopup = PopupOf(error);
            var ge = Add<GhostErrorPopUp>(error);
            ge.ErrorText = Txt("ErrorText", error);
            var errorClose = Btn("Close", error, ge.CloseButton, "Locale.Close");
            Panel(error, InMenu.GenericPopUp, errorClose, errorClose);

            var share = Pop("GhostSharePopup", root);
            container.GhostSharePopup = PopupOf(share);
            Txt("Locale.GhostShareInfo", share);
            // SendGhost calls a container method directly, not a component of the pop-up.
            var send = Btn("SendGhost", share, container.ButtonSendGhost, "Locale.SendGhost");
            var shareClose = Close(share);
            Panel(share, InMenu.GenericPopUp, shareClose, send, shareClose);

            var victory = Pop("GhostVictoryPopup", root);
            container.GhostVictoryPopup = PopupOf(victory);
            var gb = Add<GhostBeatedPopUp>(victory);
            Txt("Locale.GhostBeaten", victory);
            gb.TimeDiffText = Txt("TimeDiff", victory);
            var challenge = Btn("SendChallenge", victory, gb.ButtonSendChallenge, "Locale.SendGhost");
            var victoryClose = Close(victory);
            Panel(victory, InMenu.GenericPopUp, victoryClose, challenge, victoryClose);

            var gameEnd = Pop("GameEndPopup", root);
            container.GameEndPopup = PopupOf(gameEnd);
            Txt("Locale.GameEnd", gameEnd);
            var endClose = Close(gameEnd);
            Panel(gameEnd, InMenu.GenericPopUp, endClose, endClose);

            var dev = Pop("DevModePopup", root);
            container.DevModePopup = PopupOf(dev);
            Txt("Locale.DevGhostInfo", dev);
            // Both dev-ghost buttons call the same container method, with true or false; declining
            // is the close action.
            var race = Btn("RaceDevGhost", dev, () => container.DevGhostButton(true), "Locale.RaceDevGhost");
            var skip = Btn("NoThanks", dev, () => container.DevGhostButton(false), "Locale.NoThanks");
            Panel(dev, InMenu.DevGhost, skip, race, skip);

            var devBeaten = Pop("DevModeBeatenPopup", root);
            container.DevModeBeatenPopup = PopupOf(devBeaten);
            Txt("Locale.DevGhostBeaten", devBeaten);
            var devClose = Close(devBeaten);
            Panel(devBeaten, InMenu.GenericPopUp, devClose, devClose);

            var purchase = Pop("PurchasePopup", root);
            container.PurchasePopup = PopupOf(purchase);
            var pp = Add<PurchasePopUp>(purchase);
            Txt("Locale.Shop", purchase);
            var ppNoAds = Btn("NoAds", purchase, pp.ButtonNoAds, "Locale.RemoveAds");
            pp.NoAdsPrize = Txt("Price", ppNoAds.gameObject);
            var ppAll = Btn("UnlockAll", purchase, pp.ButtonUnlockAll, "Locale.UnlockAll");
            pp.AllPrize = Txt("Price", ppAll.gameObject);
            var ppClose = Close(purchase);
            Panel(purchase, InMenu.GenericPopUp, ppClose, ppNoAds, ppAll, ppClose);

            var chapter = Pop("PurchaseChapterPopup", root);
            container.PurchaseChapterPopup = PopupOf(chapter);
            var pc = Add<PurchaseChapterPopUp>(chapter);
            Txt("Locale.BuyChapter", chapter);
            pc.Chapter3Image = Add<Image>(Ui("Preview", chapter));
            pc.Chapter3Sprites = new[] { Asset<Sprite>("Chapter3a"), Asset<Sprite>("Chapter3b") };
            var pcChapter = Btn("BuyChapter", chapter, pc.ButtonChapter3, "Locale.Buy");
            pc.ChapterPrize = Txt("Price", pcChapter.gameObject);
            var pcAll = Btn("UnlockAll", chapter, pc.ButtonUnlockAll, "Locale.UnlockAll");
            pc.AllPrize = Txt("Price", pcAll.gameObject);
            var pcClose = Close(chapter);
            Panel(chapter, InMenu.GenericPopUp, pcClose, pcChapter, pcAll, pcClose);

            // The info text and the loading cover are plain hidden objects, not Popups, so the
            // host's pop-up rules ignore them. The cover is returned for Main.
            var info = Off(Ui("Info", root, typeof(Animator)));
            container.InfoPopUp = Txt("InfoText", info);
            var cover = Off(Ui("LoadingCover", root));
            Txt("Locale.Loading", cover);
            return cover;
        }

        /// <summary>
        /// A CarInMenus showing the car names through UI Text models.
        /// </summary>
        static CarInMenus MenuCar(GameObject parent)
        {
            var go = Ui("Car", parent);
            var car = Add<CarInMenus>(go);
            car.RootTransform = Models(go, false);
            return car;
        }

        /// <summary>
        /// Builds the car item: locked, normal and selected states, star and sticker lock counters,
        /// and Select, TestDrive and Buy buttons bound through Call. A copy of the item therefore
        /// calls its own CarItem.
        /// </summary>
        static CarItem CarItem(GameObject parent)
        {
            var go = Ui("CarItem", parent);
            var item = Add<CarItem>(go);
            item.RootTransform = Models(go, false);
            item.LockedObject = Txt("Locked", go, "(locked)").gameObject;
            item.NormalObject = Ui("Normal", go);
            item.SelectedObject = Txt("Selected", go, "(selected)").gameObject;
            item.StarLockItem = Ui("StarLock", go);
            Txt("Count", item.StarLockItem);
            Txt("Icon", item.StarLockItem, "*");
            item.StickerLockItem = Ui("StickerLock", go);
            Txt("Count", item.StickerLockItem);
            Txt("Icon", item.StickerLockItem, "dev");
            item.SelectButton = Btn("Select", go, item, "ButtonSelect", "Locale.Select").gameObject;
            item.TestDriveObject = Btn("TestDrive", go, item, "ButtonTestDrive", "Locale.TestDrive").gameObject;
            item.TestDriveRunningObject = Ui("TestDriveRunning", go);
            item.TestDriveTimerText = Txt("TrialTimer", item.TestDriveRunningObject);
            // Buy has no label, so its only text is the price added next.
            item.BuyButton = Btn("Buy", go, item, "ButtonBuy").gameObject;
            item.CarPrize = Txt("Price", item.BuyButton);
            return item;
        }

        /// <summary>
        /// A separate test scene at build index 15. It holds a camera, a ShowFPS object, a
        /// text-mesh marker, skinned UI and colliders with DrawGizmo.
        /// </summary>
        static void Demo()
        {
            var root = Obj("Demo", null);
            // The root sits at the origin, so the camera ends up at world position (0, 10, -10)
            // and is tagged MainCamera.
            At(Obj("DemoCamera", root, typeof(Camera)), 0f, 10f, -10f).tag = "MainCamera";
            Add<ShowFPS>(Obj("Fps", root));
            Add<HighlightNearestFace>(Mesh("Mover", root, "o").gameObject);

            // One FlexUIData asset holds the button sprite and color block and the text colors and
            // sizes handed to FlexButton and FlexText.
            var skin = Asset<FlexUIData>("RallySkin");
            skin.ButtonSprite = Asset<Sprite>("RallyButton");
            skin.ButtonColors = new ColorBlock { normalColor = Color.white, highlightedColor = Color.yellow, pressedColor = Color.gray, disabledColor = Color.gray, colorMultiplier = 1f, fadeDuration = 0.1f };
            skin.TextColor = Color.black;
            skin.HeaderTextColor = Color.red;
            skin.HeaderTextFontSize = 48;
            skin.BaseTextColor = Color.white;
            skin.BaseTextFontSize = 24;
            skin.PopUpTextColor = Color.yellow;
            var canvas = Ui("Canvas", root);
            var button = Btn("SkinnedButton", canvas, (UnityEngine.Events.UnityAction)null, "Go");
            var flex = Add<FlexButton>(button.gameObject);
            flex.Skin = skin;
            flex.ButtonImage = button.GetComponent<Image>();
            flex.Icon = Add<Image>(Ui("Icon", button.gameObject));
            // ButtonText takes every Text under the button; from Btn that is the single Label
            // child reading Go.
            flex.ButtonText = button.GetComponentsInChildren<Text>();
            // One skinned text is made per TextType value, named Skinned plus the value and
            // reading the value plus " text". An unskinned FlexText follows.
            foreach (FlexText.TextType type in Enum.GetValues(typeof(FlexText.TextType)))
            {
                var text = Add<FlexText>(Txt("Skinned" + type, canvas, type + " text").gameObject);
                text.Skin = skin;
                text.TextObjectType = type;
            }
            Add<FlexText>(Txt("Unskinned", canvas, "plain text").gameObject);

            // These objects are for the host's gizmos command: a box collider centred 0.5 up with
            // size (1, 2, 1), a green capsule of height 4 and radius 1, a mesh collider with the
            // Rock mesh, and a disabled box collider.
            var box = At(Obj("GizmoBox", root), 2f, 0f, 0f);
            var boxCollider = Add<BoxCollider>(box);
            boxCollider.center = new Vector3(0f, 0.5f, 0f);
            boxCollider.size = new Vector3(1f, 2f, 1f);
            Add<DrawGizmo>(box);
            var capsule = At(Obj("GizmoCapsule", root), -2f, 0f, 0f);
            var capsuleCollider = Add<CapsuleCollider>(capsule);
            capsuleCollider.height = 4f;
            capsuleCollider.radius = 1f;
            Add<DrawGizmo>(capsule).GizmoColor = Color.green;
            var rock = Obj("GizmoMesh", root);
            Add<MeshCollider>(rock).sharedMesh = Asset<UnityEngine.Mesh>("Rock");
            Add<DrawGizmo>(rock);
            var off = Obj("GizmoOff", root);
            // Only the collider is disabled; DrawGizmo stays enabled, so gizmos still lists this
            // object.
            Add<BoxCollider>(off).enabled = false;
            Add<DrawGizmo>(off);
        }
    }
}
