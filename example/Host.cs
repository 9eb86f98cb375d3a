/*
 * Drives the game from text commands. Start applies the parsed settings to the application,
 * registers the scenes and loads the first one. Execute then turns each typed line into input, a
 * click, a query or a wait, followed by engine frames. Queries read the live hierarchy through
 * Walk, which goes depth first and skips inactive or out-of-view objects unless told not to, so
 * listings and name matches follow hierarchy order. Exceptions from commands and frames gather in
 * EngineHost.Exceptions and are printed once each after the frames that follow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SA.IOSNative.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// The host's settings: from arguments first, then from environment variables.
    /// </summary>
    public class HostSettings
    {
        public const string Usage = "usage: Example [--save DIR] [--tv] [--platform NAME] [--offline] [--url URL] [--ghost-server URL] [--scene NAME] [--echo]\n" +
            "environment: RALLY_SAVE, RALLY_TV=1, RALLY_PLATFORM, RALLY_OFFLINE=1, RALLY_URL, RALLY_GHOST_SERVER, RALLY_SCENE, RALLY_ECHO=1";

        public string SaveFolder = Path.Combine(Path.GetTempPath(), "rally-save");
        public RuntimePlatform Platform = RuntimePlatform.Android;
        public bool Offline;
        public string LaunchUrl = string.Empty;
        public string GhostServer;
        public string StartScene = "Splash";
        public bool Echo;

        /// <summary>
        /// Returns null on any bad input, and Program then prints Usage. Bad input is an unknown
        /// option, an option missing its value, or a platform name that is not a RuntimePlatform
        /// member, which is matched ignoring case.
        /// </summary>
        public static HostSettings From(string[] args, Func<string, string> env)
        {
            var s = new HostSettings();
            string Env(string key) => env == null ? null : env(key);
            // A switch variable counts as on only for 1 or true in any case; any other value, or
            // none, leaves it off.
            bool On(string key) => Env(key) == "1" || string.Equals(Env(key), "true", StringComparison.OrdinalIgnoreCase);
            s.SaveFolder = Env("RALLY_SAVE") ?? s.SaveFolder;
            if (Env("RALLY_PLATFORM") != null && !Enum.TryParse(Env("RALLY_PLATFORM"), true, out s.Platform)) return null;
            // This is checked after RALLY_PLATFORM, so RALLY_TV=1 wins over it.
            if (On("RALLY_TV")) s.Platform = RuntimePlatform.tvOS;
            s.Offline = On("RALLY_OFFLINE");
            s.LaunchUrl = Env("RALLY_URL") ?? s.LaunchUrl;
            s.GhostServer = Env("RALLY_GHOST_SERVER");
            s.StartScene = Env("RALLY_SCENE") ?? s.StartScene;
            s.Echo = On("RALLY_ECHO");
            // Arguments are read after the environment and in order, so they override it and a
            // later option beats an earlier one. "--platform IPhonePlayer --tv" ends on tvOS,
            // while "--tv --platform Android" ends on Android.
            for (var i = 0; i < args.Length; i++)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--tv": s.Platform = RuntimePlatform.tvOS; continue;
                    case "--offline": s.Offline = true; continue;
                    case "--online": s.Offline = false; continue;
                    case "--echo": s.Echo = true; continue;
                }
                // Every other option needs a following word, so --scene as the last argument fails
                // the whole parse.
                if (value == null) return null;
                switch (args[i])
                {
                    case "--save": s.SaveFolder = value; break;
                    case "--platform": if (!Enum.TryParse(value, true, out s.Platform)) return null; break;
                    case "--url": s.LaunchUrl = value; break;
                    case "--ghost-server": s.GhostServer = value; break;
                    case "--scene": s.StartScene = value; break;
                    default: return null;
                }
                // This skips the value just consumed, so "--scene Demo --echo" reads both options.
                i++;
            }
            return s;
        }
    }

    /// <summary>
    /// The host's part of Unity: scenes registered, frames run on game time, typed player input.
    /// </summary>
    public static class Host
    {
        public const string GhostHost = "ghostshare.example";

        public const string Help = "commands: wait S | click NAME | press NAME | hold NAME | release NAME | axis NAME VALUE | screen | inspect NAME[.member...] | gizmos | net on|off | answer yes|no | open URL | quit";

        static HostSettings _settings;
        /// <summary>
        /// This counts how many entries of EngineHost.Exceptions are already printed, so Execute
        /// writes each one only once.
        /// </summary>
        static int _reportedExceptions;

        /// <summary>
        /// The save folder, platform, reachability and launch URL are all set before the scenes are
        /// registered and the start scene loads, so that scene's first frame already sees them.
        /// </summary>
        public static void Start(HostSettings settings, TextWriter output)
        {
            _settings = settings;
            EngineHost.Reset();
            // The report counter indexes EngineHost.Exceptions, so it restarts together with the
            // engine.
            _reportedExceptions = 0;
            // CreateDirectory leaves an existing folder and the saves in it in place.
            Directory.CreateDirectory(settings.SaveFolder);
            Application.persistentDataPath = settings.SaveFolder;
            Application.platform = settings.Platform;
            Application.internetReachability = settings.Offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
            AppController.LaunchUrlSetting = settings.LaunchUrl ?? string.Empty;
            if (!string.IsNullOrEmpty(settings.GhostServer))
            {
                WWW.HostOverrides[GhostHost] = settings.GhostServer;
            }
            Scenes.Register();
            SceneManager.LoadScene(settings.StartScene);
            // One step runs before any command, so the first Execute comes after one frame of the
            // start scene.
            EngineHost.Step();
        }

        /// <summary>
        /// Runs one typed command, then at least one frame. Returns false once the game has quit.
        /// </summary>
        public static bool Execute(string line, TextWriter output)
        {
            // A null line counts as blank. Blank lines and lines starting with # return at once
            // without a frame, so scripts can carry comments; echo still prints the # lines.
            line = (line ?? string.Empty).Trim();
            if (_settings != null && _settings.Echo && line.Length > 0) output.WriteLine("> " + line);
            if (line.Length == 0 || line.StartsWith("#")) return true;
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var arg = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            // Every command except quit ends by stepping this many frames; only wait changes the
            // number.
            var frames = 1;
            try
            {
                switch (command)
                {
                    case "wait":
                        float seconds;
                        if (!float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
                        {
                            output.WriteLine("wait needs seconds");
                            break;
                        }
                        // The time is rounded to whole frames and never goes below one. With a
                        // 0.02 s frame time, wait 0.5 runs 25 frames, and both wait 0.01 and wait
                        // 0 run 1. Invariant culture keeps the dot as the decimal mark on every
                        // system.
                        frames = Math.Max(1, (int)Math.Round(seconds / EngineHost.FrameTime));
                        break;
                    case "click":
                        Click(arg, output);
                        break;
                    case "press":
                        // The key or button is down for one step and then released. The frame loop
                        // below then steps once more, so the release is seen too.
                        SetInput(arg, true);
                        EngineHost.Step();
                        SetInput(arg, false);
                        break;
                    case "hold":
                    case "release":
                        // A Press component on an active, in-view object of exactly that name
                        // takes the hold or release first; otherwise it goes to a key or button.
                        var held = Walk(false).Select(t => t.GetComponent<Press>()).FirstOrDefault(p => p != null && p.name == arg);
                        if (held != null) held.Set(command == "hold");
                        else SetInput(arg, command == "hold");
                        break;
                    case "axis":
                        var parts = arg.Split(' ');
                        float value;
                        // This needs exactly two words, as in "axis Horizontal -1".
                        if (parts.Length != 2 || !float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                        {
                            output.WriteLine("axis needs NAME VALUE");
                            break;
                        }
                        Input.SetAxis(parts[0], value);
                        break;
                    case "screen":
                        Screen(output);
                        break;
                    case "inspect":
                        Inspect(arg, output);
                        break;
                    case "gizmos":
                        DrawGizmos(output);
                        break;
                    case "net":
                        // Any argument except off, even none, turns the network on.
                        Application.internetReachability = arg == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                        output.WriteLine("net " + (arg == "off" ? "off" : "on"));
                        break;
                    case "answer":
                        // Only yes answers yes; anything else answers no.
                        AndroidDialog.Answer = arg == "yes" ? AndroidDialogResult.YES : AndroidDialogResult.NO;
                        output.WriteLine("dialogs answer " + (arg == "yes" ? "yes" : "no"));
                        break;
                    case "open":
                        AppController.OpenURL(arg);
                        break;
                    case "quit":
                        // quit returns at once, stepping no frame and printing nothing more.
                        EngineHost.Quit();
                        output.WriteLine("quit");
                        return false;
                    case "help":
                        output.WriteLine(Help);
                        break;
                    default:
                        output.WriteLine("unknown command " + command + "; " + Help);
                        break;
                }
            }
            catch (Exception e)
            {
                // Command exceptions join the engine's list and are printed below. A
                // TargetInvocationException from a reflected call is replaced by the exception it
                // wraps, so the message names the real failure.
                EngineHost.Exceptions.Add(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
            // The loop stops early once the game requests a quit, so a long wait ends at that
            // frame.
            for (var i = 0; i < frames && !EngineHost.QuitRequested; i++) EngineHost.Step();
            for (; _reportedExceptions < EngineHost.Exceptions.Count; _reportedExceptions++)
            {
                var e = EngineHost.Exceptions[_reportedExceptions];
                // The first non-empty stack-trace line is printed as the place of the throw.
                var at = (e.StackTrace ?? string.Empty).Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
                output.WriteLine("exception: " + e.GetType().Name + ": " + e.Message + (at != null ? " " + at : string.Empty));
            }
            // A quit the game requested during these frames is completed here, and the false
            // return ends Program's read loop.
            if (EngineHost.QuitRequested) EngineHost.Quit();
            output.Flush();
            return !EngineHost.QuitRequested;
        }

        /// <summary>
        /// A name that starts with a letter and matches a KeyCode member exactly, such as Space,
        /// drives that key. Anything else, such as space or Submit, drives the virtual button of
        /// that name. The letter test keeps digits such as 32 from parsing as key codes.
        /// </summary>
        static void SetInput(string name, bool down)
        {
            KeyCode key;
            if (name.Length > 0 && char.IsLetter(name[0]) && Enum.TryParse(name, false, out key))
            {
                Input.SetKey(key, down);
            }
            else
            {
                Input.SetButton(name, down);
            }
        }

        /// <summary>
        /// NAME is the button's name, the end of its path, or one of its texts; "ROW/NAME" takes
        /// the button nearest to an object named ROW or showing the text ROW; "NAME#2" the second
        /// of several.
        /// </summary>
        static void Click(string name, TextWriter output)
        {
            var nth = 1;
            var hash = name.LastIndexOf('#');
            // int.TryParse leaves 0 when it fails, hence the reset to 1. A # at index 0 stays part
            // of the name, and "Close#x" looks for a button named Close#x.
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)) name = name.Substring(0, hash);
            else nth = 1;
            var all = Walk(false).ToList();
            // Buttons come from active, in-view objects whose Button component is enabled.
            // Interactability is checked only after choosing, so a greyed-out button is reported
            // rather than missed.
            var buttons = all.Select(t => t.GetComponent<Button>()).Where(b => b != null && b.enabled).ToList();
            bool Shows(Transform t, string text) => t.name == text || t.GetComponentsInChildren<Text>().Any(x => x.enabled && string.Equals(x.text, text, StringComparison.OrdinalIgnoreCase));
            var slash = name.LastIndexOf('/');
            var own = slash < 0 ? name : name.Substring(slash + 1);
            // Buttons are matched by name first: the button's own name equals the part after the
            // last slash, or its path ends with the whole argument.
            var found = buttons.Where(b => b.name == own || PathOf(b.transform).EndsWith("/" + name)).ToList();
            // Only when no name matches are buttons matched by the text they show: their own name,
            // or an enabled Text below them that equals it ignoring case.
            if (found.Count == 0) found = buttons.Where(b => Shows(b.transform, own)).ToList();
            if (slash > 0)
            {
                var row = name.Substring(0, slash);
                bool Under(Transform t, Transform p) { for (; t != null; t = t.parent) if (t == p) return true; return false; }
                // ROW's row: the lowest object around a thing named or showing ROW that holds a button, shown or not, other than that thing's own.
                var rows = all.Where(t => t.name == row || t.GetComponents<Text>().Any(x => x.enabled && string.Equals(x.text, row, StringComparison.OrdinalIgnoreCase)))
                    .Select(a => { var p = a; while (p != null && !p.GetComponentsInChildren<Button>(true).Any(b => !Under(a, b.transform))) p = p.parent; return p; })
                    .Where(p => p != null).ToList();
                // This counts parent steps from the button up to the first row object; a button in
                // no row gets int.MaxValue.
                int Distance(Button b)
                {
                    var d = 0;
                    for (var p = b.transform; p != null; p = p.parent, d++) if (rows.Contains(p)) return d;
                    return int.MaxValue;
                }
                // Take a text reading ROW on the Name text inside a TrackButton. The climb passes
                // the TrackButton, since that button contains the text, and stops at the
                // TrackItem, which holds LeaderboardButton. "ROW/LeaderboardButton" then finds
                // that item's button at distance 2 (button, Leaderboard, TrackItem), and the other
                // items' copies get int.MaxValue and drop out.
                var near = found.Select(Distance).DefaultIfEmpty(int.MaxValue).Min();
                // With no ROW object at all, the whole argument must end a button's path instead.
                // If rows exist but no candidate lies in one, near stays int.MaxValue and nothing
                // is kept.
                found = rows.Count == 0 ? buttons.Where(b => PathOf(b.transform).EndsWith("/" + name)).ToList() : found.Where(b => near != int.MaxValue && Distance(b) == near).ToList();
            }
            // An open pop-up covers the screen: only the topmost one's buttons take a click. The no-ads
            // pop-up is a banner in the track list's top bar (its button is one of the bar's pad entries).
            var top = all.Select(t => t.GetComponent<Ricimi.Popup>()).LastOrDefault(x => x != null && x.name != "NoAdsPopup");
            var onTop = found.Where(b => top != null && b.GetComponentInParent<Ricimi.Popup>() == top).ToList();
            // Matches outside the top pop-up are kept only when none lie inside it, so the check
            // below can name what covers them.
            if (onTop.Count > 0) found = onTop;
            if (found.Count < nth)
            {
                output.WriteLine("no button " + name + (nth > 1 ? "#" + nth : string.Empty));
                return;
            }
            var button = found[nth - 1];
            if (top != null && button.GetComponentInParent<Ricimi.Popup>() != top)
            {
                output.WriteLine("behind " + top.name + ": " + PathOf(button.transform));
                return;
            }
            if (!button.IsInteractable())
            {
                output.WriteLine("disabled " + PathOf(button.transform));
                return;
            }
            output.WriteLine("clicked " + PathOf(button.transform));
            try
            {
                button.onClick.Invoke();
            }
            catch (Exception e)
            {
                // A failing listener is recorded like a command exception; the click has already
                // been reported, and frames still run.
                EngineHost.Exceptions.Add(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }

        /// <summary>
        /// The editor's scene view: OnDrawGizmos of every active component, and what it drew.
        /// </summary>
        static void DrawGizmos(TextWriter output)
        {
            foreach (var t in Walk(false))
            {
                foreach (var c in t.GetComponents<MonoBehaviour>())
                {
                    // Methods of any visibility are searched, so a private OnDrawGizmos is found
                    // too. Disabled components are skipped.
                    var method = c.GetType().GetMethod("OnDrawGizmos", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (method == null || !c.enabled) continue;
                    // Shapes added during the call are those after the recorded count, so each
                    // line lists only this component's shapes: a sphere with its radius, a cube
                    // with its size, and any other shape with its mesh name or null. A throw ends
                    // the whole listing and reaches Execute wrapped in a
                    // TargetInvocationException.
                    var before = Gizmos.Drawn.Count;
                    method.Invoke(c, null);
                    var drawn = Gizmos.Drawn.Skip(before).Select(d => d.shape + (d.shape == "Sphere" ? " r=" + d.radius : d.shape == "Cube" ? " size=" + d.size : " " + (d.mesh != null ? d.mesh.name : "null")) + " at " + d.worldCenter + " " + d.color);
                    output.WriteLine(PathOf(t) + ": " + (Gizmos.Drawn.Count == before ? "nothing" : string.Join("; ", drawn)));
                }
            }
        }

        /// <summary>
        /// Every live object in hierarchy order; only active ones unless asked.
        /// </summary>
        static IEnumerable<Transform> Walk(bool includeInactive)
        {
            var roots = new List<Transform>();
            foreach (var t in Object.FindObjectsOfType<Transform>())
            {
                if (t.parent != null || roots.Contains(t)) continue;
                // A scene's root list includes its inactive roots, so those are reached through
                // any object of the same scene that FindObjectsOfType returns.
                roots.AddRange(t.gameObject.scene.GetRootGameObjects().Select(g => g.transform).Where(r => !roots.Contains(r)));
                if (!roots.Contains(t)) roots.Add(t);
            }
            // Roots are pushed reversed and children last-first, so pops come out depth first in
            // hierarchy order: a parent, then its first child's whole subtree, then the next
            // child.
            var stack = new Stack<Transform>(Enumerable.Reverse(roots));
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                // A skipped object's children are never pushed, so an inactive or out-of-view
                // object hides its whole subtree.
                if (!includeInactive && (!t.gameObject.activeSelf || OutOfView(t))) continue;
                yield return t;
                for (var i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
            }
        }

        /// <summary>
        /// A menu panel that is not active (MenuPanel.IsActive), or whose off animation played last,
        /// is where the menu camera is not; a pop-up that was never opened rests in its closed
        /// animator state.
        /// </summary>
        static bool OutOfView(Transform t)
        {
            var panel = t.GetComponent<MenuPanel>();
            var animator = t.GetComponent<Animator>();
            // Only base-layer states are checked. A panel without ActiveContent is never hidden by
            // the first rule, and a Popup without an Animator is never hidden by the second.
            return panel != null && panel.ActiveContent != null && (!panel.IsActive || animator.GetCurrentAnimatorStateInfo(0).IsName("HomeOff") || animator.GetCurrentAnimatorStateInfo(0).IsName("OptionsOff"))
                || t.GetComponent<Ricimi.Popup>() != null && animator != null && !animator.GetCurrentAnimatorStateInfo(0).IsName("Open");
        }

        /// <summary>
        /// Joins names from the root down, for example MainMenu/HomePanel/Play.
        /// </summary>
        static string PathOf(Transform t)
        {
            var path = t.name;
            for (var p = t.parent; p != null; p = p.parent) path = p.name + "/" + path;
            return path;
        }

        /// <summary>
        /// Joins the enabled, non-empty texts in the object's subtree with spaces, and adds them to
        /// used so Screen does not list them again as loose texts.
        /// </summary>
        static string Label(GameObject go, HashSet<Object> used)
        {
            var texts = go.GetComponentsInChildren<Text>().Where(x => x.enabled && x.text.Length > 0).ToList();
            if (used != null) used.UnionWith(texts);
            return string.Join(" ", texts.Select(x => Flat(x.text)));
        }

        /// <summary>
        /// Keeps each text on one output line: "A\r\nB" becomes "A / B".
        /// </summary>
        static string Flat(string s)
        {
            return s.Replace("\r", string.Empty).Replace("\n", " / ");
        }

        static string Short(Transform t)
        {
            return t.parent == null ? t.name : t.parent.name + "/" + t.name;
        }

        /// <summary>
        /// What a player sees: open pop-ups, buttons with their labels, texts and text meshes, and
        /// the labels drawn by OnGUI, one line per object.
        /// </summary>
        static void Screen(TextWriter output)
        {
            var used = new HashSet<Object>();
            // Walk visits a button before the texts inside it, so Label has marked those texts
            // used before they come up; without that order each button label would print twice.
            foreach (var t in Walk(false))
            {
                var go = t.gameObject;
                if (go.GetComponent<Ricimi.Popup>() != null) output.WriteLine("(popup " + go.name + ")");
                var button = go.GetComponent<Button>();
                if (button != null && button.enabled)
                {
                    var label = Label(go, used);
                    // The off mark means the button is enabled but not interactable.
                    output.WriteLine("[" + go.name + "]" + (label.Length > 0 ? " " + label : string.Empty) + (button.interactable ? string.Empty : " (off)"));
                }
                var text = go.GetComponent<Text>();
                if (text != null && text.enabled && !used.Contains(text) && text.text.Length > 0)
                {
                    output.WriteLine(Short(t) + ": " + Flat(text.text));
                }
                var mesh = go.GetComponent<TextMesh>();
                var renderer = go.GetComponent<Renderer>();
                // A text mesh is listed unless it has a renderer and that renderer is disabled.
                if (mesh != null && !string.IsNullOrEmpty(mesh.text) && (renderer == null || renderer.enabled))
                {
                    output.WriteLine(Short(t) + ": " + Flat(mesh.text));
                }
            }
            foreach (var label in GUI.Labels)
            {
                output.WriteLine("(label) " + Flat(label));
            }
        }

        /// <summary>
        /// The inspector's view of an object (by name or path), or of a member reached from one of
        /// its components: "Car.CarGears.Gear", "AudioController.audioMixer".
        /// </summary>
        static void Inspect(string arg, TextWriter output)
        {
            var all = Walk(true).ToList();
            Transform target = null;
            var rest = string.Empty;
            // The longest prefix is tried first, cutting at each dot from the right, so names that
            // contain dots still work. "Car.CarGears.Gear" tries the whole text, then
            // Car.CarGears, then Car, and whatever follows the cut becomes the member path.
            for (var cut = arg.Length; cut > 0; cut = arg.LastIndexOf('.', cut - 1))
            {
                var name = arg.Substring(0, cut);
                // An active object with exactly this name wins; otherwise any object with the
                // name, or whose path ends with it, is taken.
                target = all.FirstOrDefault(t => t.name == name && t.gameObject.activeInHierarchy) ?? all.FirstOrDefault(t => t.name == name || PathOf(t).EndsWith("/" + name));
                if (target != null)
                {
                    rest = cut < arg.Length ? arg.Substring(cut + 1) : string.Empty;
                    break;
                }
                if (cut <= 0) break;
            }
            if (target == null)
            {
                output.WriteLine("no object " + arg);
                return;
            }
            object value = target.gameObject;
            // Each step takes a component of that type name while the current value is a
            // GameObject, and otherwise a field or property through Member. A null value or an
            // unknown name stops with no member.
            foreach (var member in rest.Split('.', StringSplitOptions.RemoveEmptyEntries))
            {
                var go = value as GameObject;
                var component = go != null ? go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == member) : null;
                var ok = component != null;
                value = ok ? component : Member(value, member, out ok);
                if (!ok)
                {
                    output.WriteLine("no member " + member);
                    return;
                }
            }
            // A GameObject prints its own state and then one line of public members per component,
            // leaving out the Transform.
            if (value is GameObject obj)
            {
                output.WriteLine(PathOf(obj.transform) + " active=" + obj.activeSelf + " inHierarchy=" + obj.activeInHierarchy + " tag=" + obj.tag + " pos=" + obj.transform.position);
                foreach (var c in obj.GetComponents<Component>())
                {
                    if (c is Transform) continue;
                    output.WriteLine("  " + c.GetType().Name + ": " + Fields(c));
                }
                return;
            }
            // Values that are neither simple nor collections also list their public members after
            // the formatted value.
            output.WriteLine(arg + " = " + Format(value, 0) + (value != null && !Simple(value.GetType()) && !(value is IEnumerable) ? " {" + Fields(value) + "}" : string.Empty));
        }

        /// <summary>
        /// Walks the type and then each base type, because asking the derived type does not return
        /// a base class's private fields. At each level a field wins over a property, and indexers
        /// are skipped; members may be static or instance, of any visibility.
        /// </summary>
        static object Member(object value, string name, out bool ok)
        {
            ok = false;
            if (value == null) return null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            for (var type = value.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, flags);
                if (field != null)
                {
                    ok = true;
                    return field.GetValue(value);
                }
                var property = type.GetProperty(name, flags);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    ok = true;
                    return property.GetValue(value);
                }
            }
            return null;
        }

        /// <summary>
        /// Fields stops climbing at these types, so only members declared by game types are listed,
        /// not the engine's own.
        /// </summary>
        static readonly Type[] EngineBases = { typeof(MonoBehaviour), typeof(Behaviour), typeof(Component), typeof(Object), typeof(object) };

        static string Fields(object o)
        {
            var parts = new List<string>();
            // DeclaredOnly on each level keeps an inherited member from appearing twice. Only
            // public instance fields and readable, non-indexed properties are listed, each
            // formatted one level deep.
            for (var type = o.GetType(); type != null && Array.IndexOf(EngineBases, type) < 0; type = type.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
                foreach (var f in type.GetFields(flags))
                {
                    parts.Add(f.Name + "=" + Format(f.GetValue(o), 1));
                }
                foreach (var p in type.GetProperties(flags))
                {
                    if (p.GetIndexParameters().Length > 0 || p.GetGetMethod() == null) continue;
                    // A getter that throws is left out of the list rather than ending the dump.
                    try
                    {
                        parts.Add(p.Name + "=" + Format(p.GetValue(o), 1));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return string.Join(", ", parts);
        }

        /// <summary>
        /// UnityEngine value types count as simple only when they declare their own ToString, as
        /// Vector3 and Color do.
        /// </summary>
        static bool Simple(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || (t.IsValueType && t.Namespace == "UnityEngine" && t.GetMethod("ToString", Type.EmptyTypes).DeclaringType == t);
        }

        static string Format(object v, int depth)
        {
            if (v == null) return "null";
            // A destroyed engine object compares as false and prints null; a live one prints its
            // name in single quotes.
            if (v is Object uo) return uo ? "'" + uo.name + "'" : "null";
            var t = v.GetType();
            if (v is string s) return "\"" + Flat(s) + "\"";
            if (Simple(t)) return Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
            if (v is IEnumerable e)
            {
                var items = e.Cast<object>().ToList();
                // Collections whose items all have a Color member named color are summarised by
                // color. Items colored A, A, B print "[3] A x2, B x1 at 2", where the index is
                // given only for a color that appears once.
                var colors = items.Select(i => i == null ? null : Member(i, "color", out var ok) as Color?).ToList();
                if (items.Count > 0 && colors.All(c => c.HasValue))
                {
                    return "[" + items.Count + "] " + string.Join(", ", colors.GroupBy(c => c.Value).Select(g => g.Key + " x" + g.Count() + (g.Count() == 1 ? " at " + colors.IndexOf(g.Key) : string.Empty)));
                }
                // Other collections list at most 12 items, each formatted one level shallower.
                // Longer collections, or any at depth 0, print only their count.
                return depth > 0 && items.Count <= 12 ? "[" + string.Join(", ", items.Select(i => Format(i, depth - 1))) + "]" : "[" + items.Count + "]";
            }
            return depth > 0 ? "{" + Fields(v) + "}" : t.Name;
        }
    }
}
