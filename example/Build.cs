/*
 * Builds scene objects and wires their buttons in code, each helper returning what it made so
 * calls can nest, as in Txt("Logo", Ui("Canvas", splash), "Rally"). Obj and Ui create a named
 * object under an optional parent, and the other helpers add a text, button, asset or menu-panel
 * setup on top of them. Call holds a button's target and method name as fields and binds them only
 * in Awake, so a copy of the object calls its own copy of the target.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// What a scene file would hold for a button: a call on a target, kept as serialized data so that
    /// a clone's button calls the clone (runtime listeners are not copied by Instantiate).
    /// </summary>
    public class Call : MonoBehaviour
    {
        public Object Target;
        public string Method;

        void Awake()
        {
            // GetMethod with an empty type list finds only a public, parameterless method on the
            // target's runtime type. Reflection's Invoke wraps anything that method throws in a
            // TargetInvocationException, which the host unwraps before reporting it.
            GetComponent<Button>().onClick.AddListener(() => Target.GetType().GetMethod(Method, Type.EmptyTypes).Invoke(Target, null));
        }
    }

    /// <summary>
    /// Helpers that make scene objects in code.
    /// </summary>
    public static class Build
    {
        public static GameObject Obj(string name, GameObject parent, params Type[] components)
        {
            var go = new GameObject(name, components);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            return go;
        }

        public static GameObject Ui(string name, GameObject parent, params Type[] components)
        {
            return Obj(name, parent, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        }

        public static GameObject Off(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        public static GameObject At(GameObject go, float x, float y, float z)
        {
            go.transform.localPosition = new Vector3(x, y, z);
            return go;
        }

        public static T Add<T>(GameObject go) where T : Component
        {
            return go.AddComponent<T>();
        }

        public static T Asset<T>(string name) where T : Object
        {
            // ScriptableObject types have to come from CreateInstance. Any other type is built
            // through its parameterless constructor, which may be non-public because of the true
            // argument.
            var asset = typeof(ScriptableObject).IsAssignableFrom(typeof(T)) ? (T)(Object)ScriptableObject.CreateInstance(typeof(T)) : (T)Activator.CreateInstance(typeof(T), true);
            asset.name = name;
            return asset;
        }

        public static Text Txt(string name, GameObject parent, string text = "")
        {
            var t = Ui(name, parent).AddComponent<Text>();
            t.text = text;
            return t;
        }

        public static TextMesh Mesh(string name, GameObject parent, string text)
        {
            var t = Obj(name, parent).AddComponent<TextMesh>();
            t.text = text;
            return t;
        }

        /// <summary>
        /// A button with its listener; a label starting with "Locale." is a child Text of that name,
        /// which MenuLocalization fills in.
        /// </summary>
        public static Button Btn(string name, GameObject parent, UnityAction action, string label = null)
        {
            var b = Ui(name, parent, typeof(Image)).AddComponent<Button>();
            if (action != null) b.onClick.AddListener(action);
            // A null label adds no text. The label "Play" gives a child Text named Label that
            // reads Play, while "Locale.Play" gives an empty child Text named Locale.Play.
            if (label != null) Txt(label.StartsWith("Locale.") ? label : "Label", b.gameObject, label.StartsWith("Locale.") ? string.Empty : label);
            return b;
        }

        public static Button Btn(string name, GameObject parent, Object target, string method, string label = null)
        {
            // The button gets no runtime listener; its click runs only through the Call component
            // added next.
            var b = Btn(name, parent, (UnityAction)null, label);
            var call = b.gameObject.AddComponent<Call>();
            call.Target = target;
            call.Method = method;
            return b;
        }

        public static Button Close(GameObject popup, string name = "Close")
        {
            // The Popup is fetched once, when the button is built, so the object must already
            // carry one. Each click closes that pop-up and then calls PopPanel.
            var p = popup.GetComponent<Ricimi.Popup>();
            return Btn(name, popup, () =>
            {
                p.Close();
                CustomInputController.Instance.PopPanel();
            }, "Locale.Close");
        }

        public static MenuPanel Panel(GameObject go, CustomInputController.InputMenu menu, Button close, params Component[] inputs)
        {
            // A MenuPanel that is already there, such as the one PanelObject adds, is reused. Each
            // call replaces the whole Inputs value, so the last call on an object wins.
            var panel = go.GetComponent<MenuPanel>() ?? go.AddComponent<MenuPanel>();
            // Only each input's GameObject is kept, so any component of the object can be passed:
            // a Button, or a Transform as Achievements does.
            panel.Inputs = new CustomInputController.InputButtons { InMenu = menu, InObjects = inputs.Select(c => c.gameObject).ToArray(), CloseAction = close };
            return panel;
        }

        public static AudioClip Clip(string name)
        {
            return Asset<AudioClip>(name);
        }
    }
}
